/*
 * Forwards a rocket hit to the delegate in mOnRocketHit, and does nothing when none is assigned.
 */
using UnityEngine;
public class RocketHandler : MonoBehaviour {
     public delegate void RocketEvent(Rocket missile);
     public RocketEvent mOnRocketHit;

     public void OnRocketHit( Rocket missile ){
          if( mOnRocketHit != null)
               mOnRocketHit(missile);
     }
}
