using UnityEngine;

/// <summary>
/// A sticker offered in the sticker book: it follows the pointer while dragged and is saved where
/// it is let go.
/// </summary>
public class DragScript : MonoBehaviour {

	// Index into StickerController.stickerObjects of the sprite this sticker shows.
	public int spriteNumber;

	void OnMouseDrag () {
		Vector3 point = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		transform.position = new Vector3(point.x, point.y, 0);
	}

	void OnMouseUp () {
		StickerController.Instance.newSaveSticker(gameObject);
	}
}
