using UnityEngine;

// Base behaviour that gives access to the scene's game master
public class TNMonoBehaviour : MonoBehaviour {
	private GameMaster gameMaster;
    public GameMaster GameMaster { 
        get {
			// Found once by object name and cached; a missing object throws here.
			if (gameMaster == null) {
				gameMaster = GameObject.Find("GameMaster").GetComponent<GameMaster>();
			}
			return gameMaster;
        }
    }
}
