/*
 * Sets up ambient weather over the scene's terrain. It spawns 50 clouds 300 units up at the
 * terrain's left or right edge, one every 0.7 seconds, each sent toward the opposite edge. It also
 * randomly turns on dust, snow or neither.
 */
using System;
using System.Collections;
using UnityEngine;

public class WeatherController : MonoBehaviour
{
	private void Start()
	{
		this._cloudsContainer = GameObject.Find("CloudsContainer").transform;
		this._rainyCloud = Resources.Load<GameObject>("WeatherEffects/Prefabs/RainyCloud");
		this._clearCloud = Resources.Load<GameObject>("WeatherEffects/Prefabs/Cloud");
		this._dustParticle = GameObject.Find("Terrain Area/Terrain_x0_y0/Dust");
		this._snowStorm = GameObject.Find("Terrain Area/Terrain_x0_y0/SnowStorm");
		Terrain terrain = UnityEngine.Object.FindObjectOfType<Terrain>();
		this._terrainPosition = terrain.GetPosition();
		this._terrainSize = terrain.terrainData.size;
		// Index 0 is the terrain's minimum x and index 1 is its maximum x; spawning picks one of
		// the two.
		this._terrainEdgesX = new float[] { this._terrainPosition.x, this._terrainPosition.x + this._terrainSize.x };
		base.StartCoroutine(this.CreateClouds());
		// With int bounds the upper limit is exclusive, so this yields 0, 1 or 2, and 2 leaves
		// both effects off.
		switch (UnityEngine.Random.Range(0, 3))
		{
		case 0:
			this._dustParticle.SetActive(true);
			break;
		case 1:
			this._snowStorm.SetActive(true);
			break;
		}
		this._startTime = DateTime.Now;
	}

	private IEnumerator CreateClouds()
	{
		int index = 0;
		while (index < cloudCount)
		{
			float cloudStartPositionZ = UnityEngine.Random.Range(this._terrainPosition.z, this._terrainPosition.z + this._terrainSize.z);
			float cloudStartPositionX = this._terrainEdgesX[UnityEngine.Random.Range(0, 2)];
			// Rainy and clear clouds are equally likely.
			GameObject cloud = UnityEngine.Object.Instantiate<GameObject>((0 == UnityEngine.Random.Range(0, 2)) ? this._rainyCloud : this._clearCloud, this._cloudsContainer);
			Transform cloudTransform = cloud.transform;
			MovingCloud movingCloud = cloud.GetComponent<MovingCloud>();
			// Exact float equality holds here because the start value was copied from this same
			// array.
			if (cloudStartPositionX == this._terrainEdgesX[0])
			{
				movingCloud.EndPosition = this._terrainEdgesX[1];
			}
			else
			{
				movingCloud.EndPosition = this._terrainEdgesX[0];
			}
			// The new cloud's Start runs after this assignment, so it records this edge as its
			// start position.
			cloudTransform.position = new Vector3(cloudStartPositionX, 300f, cloudStartPositionZ);
			index++;
			yield return new WaitForSeconds(0.7f);
		}
		yield break;
	}

	private GameObject _rainyCloud;

	private GameObject _clearCloud;

	private GameObject _dustParticle;

	private GameObject _snowStorm;

	private Transform _cloudsContainer;

	private Vector3 _terrainPosition;

	private Vector3 _terrainSize;

	private float[] _terrainEdgesX;

	private const int cloudCount = 50;

	private DateTime _startTime;
}
