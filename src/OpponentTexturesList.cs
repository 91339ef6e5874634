/*
 * Looks up a texture by id in the inspector-filled texturesList; the first matching entry wins,
 * and null is returned when none matches.
 */
using UnityEngine;

public class OpponentTexturesList : MonoBehaviour {

	[System.Serializable]
	public class TextureDescr
	{
		public string id;
		public Texture texture;
	}

	public System.Collections.Generic.List<TextureDescr> texturesList;

	public Texture GetTextureByName(string textureId) {
		Texture result = null;
		foreach(TextureDescr curDescr in this.texturesList) {
			// Logs every compared entry while one particular id is being searched.
			if(textureId == "fiesta_glass_02") {
				Debug.Log("--< " + curDescr.id + " " + this.texturesList.Count);
			}
			if(curDescr.id == textureId) {
				result = curDescr.texture;
				break;
			}
		}
		return result;
	}
}
