/*
 * Simulates wind particles over a box sized by body's scale and writes them straight into a
 * ParticleSystem. Particles live in a fixed ring buffer (index, count, capacity) sized in Awake.
 * StartEmit runs a StepRun coroutine that calls OnUpdate each frame while emitting or while
 * particles remain. OnUpdate does nothing unless the camera overlaps the box. Otherwise it moves,
 * resizes and fades the particles, drops transparent ones from the head, and spawns them in pairs
 * on a timer. Body z rotation decides which side the box extends to.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 用于地管上吹风
/// </summary>
public class WindParticleController : MonoBehaviour
{
	public float rateFactor;
	public float moveSpeed;
	public float spinRange;
	public float minSize;
	public float maxSize;
	public float scaleRate;
	public float z;

	public Transform body;
	public Transform particleBody;

	float emissionRate;
	float emissionTime;
	UnityEngine.ParticleSystem.Particle[] points;
	float[] randomedRot;
	Vector3[] randomedDir;
	int index;
	int count;
	int capacity;

	Vector2 center;
	Vector2 boundingScale; // 判定框尺寸（单位1080非像素）
	Vector3 lastOffset;

	private bool mEmit = false;
	private bool mIsRunning = false;

	public ParticleSystem system;

	void Awake()
	{
		float w = Mathf.Ceil(body.localScale.x);
		float h = Mathf.Ceil(body.localScale.y);
		// Used as the seconds between spawns: emissionTime is reset to it.
		emissionRate = rateFactor / h;
		// Crossing w+2 units takes (w+2)/moveSpeed seconds. Dividing by the interval gives the
		// number of spawns in that time, and the result is doubled for pairs. Example: rateFactor
		// 2 and h 4 give an interval of 0.5; with w 10 and moveSpeed 4, 12/2 = 6, so capacity is
		// 12.
		capacity = (int)Mathf.Ceil((w + 2) / (moveSpeed * emissionRate)) * 2;
		points = new UnityEngine.ParticleSystem.Particle[capacity];
		randomedRot = new float[capacity];
		randomedDir = new Vector3[capacity];
		center = body.position;
		// body marks one end of the box. With zero z rotation the centre lies half a width to +x;
		// otherwise it lies half a width to -x.
		if (body.rotation.eulerAngles.z == 0) {
			center.x += body.localScale.x / 2;
		} else {
			center.x -= body.localScale.x / 2;
		}
		boundingScale.x = w / 2;
		boundingScale.y = h / 2;
	}

	public void StartEmit()
	{
		mEmit = true;
		if (!mIsRunning) {
			mIsRunning = true;
			StartCoroutine(StepRun());
		}
	}

	void OnEnable()
	{
		if (mEmit) {
			// Stops any loop left running before starting one, so two StepRun loops never share
			// the buffer.
			StopAllCoroutines();
			mIsRunning = true;
			StartCoroutine(StepRun());
		}
	}

	void OnDisable()
	{
		// Clearing the flag lets the next StartEmit start a fresh loop.
		mIsRunning = false;
	}

	public void StopEmit()
	{
		mEmit = false;
	}

	IEnumerator StepRun()
	{
		mIsRunning = true;

		// Keeps running after StopEmit until every live particle has faded out and been dropped.
		while (mEmit || count > 0) {
			OnUpdate();
			yield return null;
		}

		mIsRunning = false;
	}

	void OnUpdate()
	{
		if (!IsInCamera())
			return;
		Vector3 cameraPosition = World.camera.body.position;
		Vector3 particleOffset = Vector3.zero;

		if (body.rotation.eulerAngles.z == 0) {
			if (cameraPosition.y < center.y) {
				particleOffset.y = -0.5f;
			} else {
				particleOffset.y = 0.5f;
			}
			if (cameraPosition.x > center.x) {
				particleOffset.x = 1;
			}
		} else {
			if (cameraPosition.y < center.y) {
				particleOffset.y = 0.5f;
			} else {
				particleOffset.y = -0.5f;
			}
			if (cameraPosition.x < center.x) {
				particleOffset.x = 1;
			} 
		}
		particleBody.localPosition = particleOffset;
		// Converts the side offset into units scaled by the body. Example: y -0.5 with scale y 6
		// gives +3.
		particleOffset.x *= -body.localScale.x; // 调整为相对位置
		particleOffset.y *= -body.localScale.y;

		float dt = Time.deltaTime;

		for (int i = index + count - 1; i >= index; --i)
		{
			UnityEngine.ParticleSystem.Particle p = points[i % capacity];
			// Removes last frame's offset so that movement is computed in unshifted space.
			p.position -= lastOffset;

			// Over the first unit of travel, the direction blends from the particle's random
			// direction (x=0) to straight right (x=1).
			if (p.position.x < 1) {
				//潮汐算法
				float blend = 1 - p.position.x;
				Vector3 dir = Vector3.Lerp(Vector3.right, randomedDir[i % capacity], blend);
				p.position = new Vector3(
					p.position.x + moveSpeed * dir.x * dt,
					p.position.y + moveSpeed * dir.y * dt,
					z
				);
			} else {
				p.position = new Vector3(
					p.position.x + moveSpeed * dt,
					p.position.y,
					z
				);
			}
			p.rotation += randomedRot[i % capacity] * dt;

			// Particles grow in the first half of the width, quickly until they reach minSize, and
			// shrink in the second half.
			if (body.localScale.x / 2 > p.position.x) {
				if (p.size < minSize) {
					p.size += moveSpeed * minSize * dt;
				} else {
					p.size += scaleRate * dt;
				}
			} else {
				p.size -= scaleRate * dt;
			}

			//淡入
			if (p.position.x < body.localScale.x - 0.5f * moveSpeed) {
				// Fades in at 1020 alpha per second, which is about a quarter second to full. Once
				// a particle is within half a second of travel from the right edge, it fades out
				// at 510 per second.
				if (p.color.a < 255) {
					p.color = new Color32(255, 255, 255, (byte)Mathf.Min(255, p.color.a + 1020 * dt));
				}
			} else {
				p.color = new Color32(255, 255, 255, (byte)Mathf.Max(0, p.color.a - 510 * dt));
			}
			p.position += particleOffset;
			points[i % capacity] = p;
		}

		lastOffset = particleOffset;

		// This runs after the update pass, so particles spawned at alpha 0 have already gained
		// some alpha. Only the head is checked, so removal happens in spawn order.
		while (count > 0 && points[index].color.a == 0)
		{
			++index;
			--count;
			if (index == capacity)
				index = 0;
		}

		emissionTime -= dt;
		if (emissionTime <= 0 && mEmit) {
			// Example: a height of 6 gives 18 - 4 = 14.
			float yMax = body.localScale.y * body.localScale.y / 2 - 4; // 底端留2个单位空隙
			float py;
			int i;
			UnityEngine.ParticleSystem.Particle p;

			// The new slot is just past the tail, wrapping modulo capacity.
			i = (index + count) % capacity;
			p = new UnityEngine.ParticleSystem.Particle();
			p.position = new Vector3(0, Random.Range(-1.0f, 1.0f), z) + particleOffset;
			p.size = Random.Range(0, maxSize - minSize);
			p.rotation = Random.Range(0f, 360f);
			p.color = new Color32(255, 255, 255, 0);
			points[i] = p;
			// Random.Range(0,2) returns 0 or 1, which maps to a sign of -1 or +1 on a spin of
			// spinRange±20.
			randomedRot[i] = (Random.Range(spinRange - 20, spinRange + 20)) * (Random.Range(0, 2) * 2 - 1);
			py = Random.Range(-yMax, yMax);
			// Aims from the spawn height toward a random height py, with a fixed forward x of 1.
			randomedDir[i] = new Vector3(1, py - p.position.y, 0);
			randomedDir[i].Normalize();
			++count;

			//双子粒子
			i = (index + count) % capacity;
			p = new UnityEngine.ParticleSystem.Particle();
			p.position = new Vector3(0, Random.Range(-1.0f, 1.0f), z) + particleOffset;
			p.size = Random.Range(0, maxSize - minSize);
			p.rotation = Random.Range(0f, 360f);
			p.color = new Color32(255, 255, 255, 0);
			points[i] = p;
			randomedRot[i] = (Random.Range(spinRange - 20, spinRange + 20)) * (Random.Range(0, 2) * 2 - 1);
			py = Random.Range(-yMax, yMax);
			randomedDir[i] = new Vector3(1, py - p.position.y, 0);
			randomedDir[i].Normalize();
			++count;

			emissionTime = emissionRate;
		}

		// The whole array is sent each frame, including slots that are not live.
		system.SetParticles(points, capacity);
	}
 
	bool IsInCamera()
	{
		Vector3 cameraPosition = World.camera.body.position;
		Vector2 offset = new Vector2(cameraPosition.x - World.camera.cameraBounds.x, cameraPosition.y - World.camera.cameraBounds.y);
		// Checks each axis for overlap: the distance from the box centre must be smaller in
		// magnitude than offset plus the box's half size.
		if ((cameraPosition.x - center.x) * (cameraPosition.x - center.x) < (offset.x + boundingScale.x) * (offset.x + boundingScale.x) &&
			(cameraPosition.y - center.y) * (cameraPosition.y - center.y) < (offset.y + boundingScale.y) * (offset.y + boundingScale.y) ) {
			return true;
		}
		return false;
	}

	void OnDrawGizmos()
	{
		// When offscreen during play the box is hidden; in edit mode it is always drawn.
		if (Application.isPlaying && !IsInCamera())
			return;
		Gizmos.color = new Color(1, 1, 0, 0.5f);
		Vector3 p = body.position;
		if (body.rotation.eulerAngles.z == 0) {
			p.x += body.localScale.x / 2;
		} else {
			p.x -= body.localScale.x / 2;
		}
		Gizmos.DrawWireCube(p, new Vector3(body.localScale.x, body.localScale.y, 1));
	}
}
