using System.Collections.Generic;

namespace SoManyMe
{
	/// <summary>
	/// Items of one kind, the ones in use first: Items[0] to Items[CountUsedItems() - 1] are in use
	/// and the rest wait to be used again. Each item keeps its place in resourceIndex, so taking or
	/// returning one is a swap with the item at the border.
	/// </summary>
	public class ResourcePool<T> where T : class, ResourcePoolElement
	{
		private List<T> mItems;
		private int mUsedCount;

		public ResourcePool(int capacity)
		{
			mItems = new List<T>(capacity);
			mUsedCount = 0;
		}

		/// <summary>
		/// Every item, used or not, in the order described above.
		/// </summary>
		public List<T> Items
		{
			get { return mItems; }
		}

		/// <summary>
		/// All items, used or not.
		/// </summary>
		public int Count
		{
			get { return mItems.Count; }
		}

		public int CountUsedItems()
		{
			return mUsedCount;
		}

		public int CountUnusedItems()
		{
			return mItems.Count - mUsedCount;
		}

		/// <summary>
		/// The last item in use, or null when none is.
		/// </summary>
		public T FindUsedItem()
		{
			if (mUsedCount <= 0)
				return null;
			return mItems[mUsedCount - 1];
		}

		public bool Contains(T item)
		{
			int index = item.resourceIndex;
			return index >= 0 && index < mItems.Count && object.ReferenceEquals(mItems[index], item);
		}

		/// <summary>
		/// Adds an item that is not in use; an item already here is left where it is.
		/// </summary>
		public void Add(T item)
		{
			if (Contains(item))
				return;
			item.resourceIndex = mItems.Count;
			mItems.Add(item);
		}

		/// <summary>
		/// Marks the first unused item as used and returns it, or null when every item is in use.
		/// </summary>
		public T Use()
		{
			if (mUsedCount >= mItems.Count)
				return null;
			T item = mItems[mUsedCount];
			mUsedCount++;
			return item;
		}

		/// <summary>
		/// Marks the item as unused; an item not yet here is added as unused.
		/// </summary>
		public void Release(T item)
		{
			if (!Contains(item)) {
				Add(item);
				return;
			}
			int index = item.resourceIndex;
			if (index >= mUsedCount)
				return;
			mUsedCount--;
			Swap(index, mUsedCount);
		}

		/// <summary>
		/// Takes the item out of the pool for good.
		/// </summary>
		public void Remove(T item)
		{
			if (!Contains(item))
				return;
			int index = item.resourceIndex;
			if (index < mUsedCount) {
				mUsedCount--;
				Swap(index, mUsedCount);
				index = mUsedCount;
			}
			int last = mItems.Count - 1;
			Swap(index, last);
			mItems.RemoveAt(last);
		}

		private void Swap(int a, int b)
		{
			if (a == b)
				return;
			T itemA = mItems[a];
			T itemB = mItems[b];
			mItems[a] = itemB;
			mItems[b] = itemA;
			itemB.resourceIndex = a;
			itemA.resourceIndex = b;
		}
	}
}
