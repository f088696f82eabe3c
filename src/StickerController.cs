/*
 * Runs the sticker board. Start reads the placed-sticker count from PlayerPrefs, spawns four
 * draggable choices with distinct random sprites, then rebuilds earlier stickers from numbered
 * PlayerPrefs keys. When a choice is placed, newSaveSticker stores its sprite index and position
 * under the next number, sends particle and correct messages, plays the character's "Yes"
 * animation and loads the level screen after three seconds. A second store, sticker.dat in the
 * persistent data path, holds stickers as JSON; saveSticker writes it and load reads it.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using System.IO;
using com.ootii.Messages;

/// <summary>
/// Serializable lets JsonUtility write and read the Sticker list nested in StickerData; that list
/// is the only field in sticker.dat's JSON.
/// </summary>
[System.Serializable]
class StickerData {
	
	public List<Sticker> stickerList;
	
	
}

[System.Serializable]
class Sticker {
	public int stickerNumber;
	public float locationX;
	public float locationY;
	public float locationZ;
	public string name;
}



public class StickerController : MonoBehaviour {
	
	static StickerController _instance;
	public int numberOfStickers;
	List<Sticker> masterStickerList = new List<Sticker>();
	/// <summary>
	/// Count of sticker.dat entries already instantiated, so load only spawns entries past it.
	/// </summary>
	int placedStickers;

	public List<Sprite> stickerObjects;
	public GameObject stickerPrefab;

	GameObject StickerScreenCanvas;
	Animator anim;
	public GameObject character;
	
	public static StickerController Instance {
		get { return _instance; }
	}
	
	// Use this for initialization
	void Awake () {
		// The first instance becomes Instance; a later one destroys its own GameObject.
		if (_instance == null) {
			_instance = this;
		} else {
			Destroy(this.gameObject);
		}
		
	}
	
	void Start(){
		
		Debug.Log("stickers started");
		// Defaults to 0 on first run; this count must be read before loadSavedSticker, which loops
		// up to it.
		numberOfStickers = PlayerPrefs.GetInt("numberOfStickers", 0);
		Debug.Log(numberOfStickers);

		setupStickersChoices();
		loadSavedSticker();
		// anim is set only here, so newSaveSticker relies on Start having run.
		anim = character.GetComponent<Animator>();
		anim.Play("Idle");
	}

	void setupStickersChoices(){
		
		Random.seed = (int)System.DateTime.Now.Ticks;
		
		// Random.Range with ints excludes the maximum, so each index falls in 1 to Count - 1.
		int rng = Random.Range (1, stickerObjects.Count);
		int rng2 = Random.Range (1, stickerObjects.Count);
		int rng3 = Random.Range (1, stickerObjects.Count);
		int rng4 = Random.Range (1, stickerObjects.Count);

		// Redraws all four until they differ pairwise; this needs at least five sprites, since
		// four distinct values must exist in 1 to Count - 1.
		do{
			rng = Random.Range (1, stickerObjects.Count);
			rng2 = Random.Range (1, stickerObjects.Count);
			rng3 = Random.Range (1, stickerObjects.Count);
			rng4 = Random.Range (1, stickerObjects.Count);
		} while(rng==rng2 || rng == rng3 || rng == rng4 || rng2 == rng3 || rng2 == rng4 || rng3 == rng4);

		// The four choices sit in a row at y = -3, two units apart from x = -1.5 to 4.5.
		GameObject newObject1 = Instantiate (stickerPrefab, 
		                                    new Vector3 (-1.5f, -3, 0), 
		                                    Quaternion.identity);

		                                    GameObject newObject2 = Instantiate (stickerPrefab, 
		                                                                        new Vector3 (0.5f, -3, 0), 
		                                                                        Quaternion.identity);

		                                                                        GameObject newObject3 = Instantiate (stickerPrefab, 
		                                                                                                            new Vector3 (2.5f, -3, 0), 
		                                                                                                            Quaternion.identity);

		                                                                                                            GameObject newObject4 = Instantiate (stickerPrefab, 
		                                                                                                                                                new Vector3 (4.5f, -3, 0), 
		                                                                                                                                                Quaternion.identity);
		
		
		newObject1.name = "sticker1";
		newObject2.name = "sticker2";
		newObject3.name = "sticker3";
		newObject4.name = "sticker4";


		newObject1.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		newObject2.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		newObject3.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		newObject4.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		
		
		SpriteRenderer spriteR = newObject1.GetComponent<SpriteRenderer>();
		spriteR.sprite = stickerObjects[rng];
		SpriteRenderer spriteR2 = newObject2.GetComponent<SpriteRenderer>();
		spriteR2.sprite = stickerObjects[rng2];
		SpriteRenderer spriteR3 = newObject3.GetComponent<SpriteRenderer>();
		spriteR3.sprite = stickerObjects[rng3];
		SpriteRenderer spriteR4 = newObject4.GetComponent<SpriteRenderer>();
		spriteR4.sprite = stickerObjects[rng4];
		
		
		
		DragScript dragScript1 = newObject1.GetComponent<DragScript>();
		DragScript dragScript2 = newObject2.GetComponent<DragScript>();
		DragScript dragScript3 = newObject3.GetComponent<DragScript>();
		DragScript dragScript4 = newObject4.GetComponent<DragScript>();


		
		// spriteNumber carries the sprite index to the placed sticker so newSaveSticker can store
		// it.
		dragScript1.spriteNumber = rng;
		
		dragScript2.spriteNumber = rng2;
		
		dragScript3.spriteNumber = rng3;
		
		dragScript4.spriteNumber = rng4;

	}


	
	public void newSaveSticker(GameObject sticker){
		DragScript dragScript = sticker.GetComponent<DragScript>();
		Debug.Log(dragScript.spriteNumber);
		Vector3 stickerLocation = sticker.transform.position;

		// Keys are 1-based: with numberOfStickers at 2, this sticker becomes 3 and is saved as
		// "savedStickerListNumber3" and "savedSticker3x", "y", "z".
		numberOfStickers++;
		PlayerPrefs.SetInt("numberOfStickers", numberOfStickers);
		// The saved index points into stickerObjects, so the sprite list must keep its order for
		// saved stickers to reload with the same sprite.
		PlayerPrefs.SetInt("savedStickerListNumber" + numberOfStickers.ToString(), dragScript.spriteNumber);
		PlayerPrefs.SetFloat ("savedSticker" + numberOfStickers.ToString() + "x", stickerLocation.x);
		PlayerPrefs.SetFloat ("savedSticker" + numberOfStickers.ToString() + "y", stickerLocation.y);
		PlayerPrefs.SetFloat ("savedSticker" + numberOfStickers.ToString() + "z", stickerLocation.z);

		MessageDispatcher.SendMessage(this, "OnParticle",sticker.transform.position, 0);
		MessageDispatcher.SendMessage(this, "OnCorrect",1, 0);
		anim.Play("Yes");
		StartCoroutine(IdleStats());



	}

	IEnumerator IdleStats()
	{
	   yield return new WaitForSeconds(3.0f);
	   Application.LoadLevel("LevelScreen");
	}	
	
	public void loadSavedSticker(){
		for(int i =1; i<=numberOfStickers; i++){
			// Reads the keys newSaveSticker wrote for index i; a missing key reads as 0.
			int spriteNumber = PlayerPrefs.GetInt("savedStickerListNumber" + i.ToString ());
			float positionX = PlayerPrefs.GetFloat("savedSticker" + i.ToString () + "x");
			float positionY = PlayerPrefs.GetFloat("savedSticker" + i.ToString () + "y");
			float positionZ = PlayerPrefs.GetFloat("savedSticker" + i.ToString () + "z");
			
			Vector3 previousSticker = new Vector3 (positionX, positionY,  positionZ);


			GameObject newObject = Instantiate (stickerPrefab, 
		                                    previousSticker, 
		                                    Quaternion.identity);			


			SpriteRenderer spriteR = newObject.GetComponent<SpriteRenderer>();
			spriteR.sprite = stickerObjects[spriteNumber];
			
			newObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		}
	}
	
	
	
	
	
	
	
	
	
	
	/// <summary>
	/// Appends to masterStickerList, rewrites the file, then load instantiates the entries in the
	/// file that are not placed yet.
	/// </summary>
	public void saveSticker( Vector3 stickerLocation, string stickerName){
		//Save location
		
		Sticker newSticker = new Sticker ();
		Debug.Log (stickerLocation);
		newSticker.name = stickerName;
		newSticker.locationX = stickerLocation.x;
		newSticker.locationY = stickerLocation.y;
		newSticker.locationZ = stickerLocation.z;
		
		
		// masterStickerList lives only in this instance and starts empty, and File.Create replaces
		// any existing file, so sticker.dat ends up holding just the stickers saved through this
		// list.
		masterStickerList.Add (newSticker);
		
		StickerData data = new StickerData();
		data.stickerList = masterStickerList;
		
		
		
		FileStream file = File.Create(Application.persistentDataPath + "/sticker.dat");
		StreamWriter writer = new StreamWriter(file);
		writer.Write(JsonUtility.ToJson(data));
		writer.Close ();
		
		Instance.load ();
		
		
	}
	
	public void save()
	{
		FileStream file = File.Open(Application.persistentDataPath + "/sticker.dat", FileMode.Open);
		
		Sticker newSticker = new Sticker ();
		
		StreamWriter writer = new StreamWriter(file);
		writer.Write(JsonUtility.ToJson(newSticker));
		writer.Close ();
		
	}
	
	
	public void load()
	{
		// Without the file, load does nothing and placedStickers stays unchanged.
		if (File.Exists(Application.persistentDataPath + "/sticker.dat"))
		{
			FileStream file = File.Open(Application.persistentDataPath + "/sticker.dat", FileMode.Open);
			StreamReader reader = new StreamReader(file);
			StickerData data = JsonUtility.FromJson<StickerData>(reader.ReadToEnd());
			reader.Close();
			
			// Example: with placedStickers at 2 and three entries in the file, only entry 2 is
			// spawned and placedStickers becomes 3; calling load again then spawns nothing.
			for (int i=placedStickers; i<data.stickerList.Count; i++)
			{
				
				Sticker newSticker = data.stickerList[i];
				
				// Each entry's name selects a prefab under Resources/prefabs, so names saved by
				// saveSticker must match prefab names there.
				GameObject newStickerObject = Instantiate(Resources.Load("prefabs/" + newSticker.name)) as GameObject;
				newStickerObject.transform.position = new Vector3(newSticker.locationX, newSticker.locationY, newSticker.locationZ);
				
				
			}
			placedStickers = data.stickerList.Count;
		}
	}
	
}
