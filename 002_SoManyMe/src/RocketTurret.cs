/*
 * Fires rounds of pooled rockets from the mouth in a direction fixed at Awake, from reference
 * toward mouth. Update fires one shot every roundGap seconds until roundSize shots are out, then
 * starts a new round every delay seconds. Fire starts a round at once, and Awake begins idle.
 */
using UnityEngine;
public class RocketTurret : MonoBehaviour {
     // SETUP INSPECTOR 
     public RocketType bullet;
     public int roundSize = 1;
     public float roundGap = .2f;
     public float delay = 2f;
     public Transform mouth;
     public Transform reference;
     public Animation clip;
     public ParticleSystem particle;
     public SFXSet sound;
     public SFX fireSound;
     private int mRocketFamily;
     // RUNTIME STATE 
     private int mState;
     private float mTimer;
     private Quaternion mRotation;
     private Vector3    mDirection;
     private float mRoundTimer;
     // INTERFACE 
     private void Awake(){
          mRocketFamily = Rocket.GetRocketKey(bullet);
          mDirection = (mouth.position - reference.position).normalized;
          mRotation = FromRightToRotation(mDirection);
          mState = roundSize;
     }
     public void Fire(){
          mState = 0;
          mTimer = 0;
     }
     private Quaternion FromRightToRotation(Vector3 b){
          float d = Mathf.Atan2(b.y, b.x);
          return Quaternion.Euler(0f,0f,d*Mathf.Rad2Deg);
     }
     private void Update(){
          float dt = Time.deltaTime;
          mRoundTimer += dt;

          if( mState < roundSize ) {
               mTimer -= dt;
               if( mTimer <= 0 ){
                    FireOneShot();
                    mTimer = roundGap;
                    ++mState;
               }
          } else if(delay > 0f) {
               if(mRoundTimer > delay){
                    mRoundTimer -= delay;
                    mState = 0;
                    mTimer = 0f;
               }
          }
     }
    public void FireOneShot(){
        Rocket rocket = World.current.SpawnAgent(
            mRocketFamily, 
            mouth.position, 
            mRotation) as Rocket;
        rocket.direction = mDirection;
        rocket.Launch();
        // The rocket always launches; the animation, sound and particles play only when the mouth
        // passes the camera visibility check.
        if(World.camera.IsPointVisible(mouth.position, 1.2f)){
            clip.Stop();
            clip.Play();
            sound.Play(fireSound);
            particle.Play();
        }
    }
}
