using UnityEngine;

/// <summary>
/// Shows a number in the TextMesh of its object.
/// </summary>
public class mUICounter : MonoBehaviour {

	public void SetCounter(int value){
		GetComponent<TextMesh>().text = value.ToString();
	}
}
