/*
 * Holds a fixed-size byte array indexed by key and saves or loads it through binary streams, as an
 * Int32 count followed by the bytes.
 */
using UnityEngine;
using System.IO;

namespace SoManyMe {
   public class BytesStorage {
      private int mCapacity;
      private byte[] mData;
      
      public BytesStorage (int capacity) {
         mCapacity = capacity;
         mData = new byte[mCapacity];
      }
      
      public void ResetData () {
         for (int i=mCapacity - 1; i>=0; i--) {
            mData[i] = (byte)0;
         }
      }

      public void WriteData (BinaryWriter writer) {
         writer.Write(mCapacity);
         for (int i=0; i<mCapacity; i++) {
            writer.Write(mData[i]);
         }
      }
      
      /// <summary>
      /// Reads every saved byte so the stream ends past this block, but keeps only the first
      /// mCapacity. Slots the save lacks keep their current values.
      /// </summary>
      public void RestoreData (BinaryReader reader, int version) {
         int total = reader.ReadInt32();
         for (int i=0; i<total; i++) {
            byte value = reader.ReadByte();
            if (i < mCapacity) {
               mData[i] = value;
            }
         }
      }
      
      public byte GetValue (int key) {
         return mData[key];
      }
      
      /// <summary>
      /// Returns true only if the stored value changed. Keys outside 0 to capacity-1 throw.
      /// </summary>
      public bool SetValue (int key, byte value) {
         if (mData[key] == value) {
            return false;
         }
         mData[key] = value;
         return true;
      }
   }
}
