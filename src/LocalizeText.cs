using UnityEngine;

[AddComponentMenu("Localization Manager/Localize Text")]
public class LocalizeText : MonoBehaviour
{
    private string lastText = "";
    private float paragraphLength = 0f;
    private TextMesh text_mesh;
   	
    void Awake()                             
    {
        // Objects that carry a TextShadow are left alone and disable this component.
        if (GetComponent("TextShadow"))
		{					
           	enabled = false;
			return;
        }
		text_mesh = GetComponent<TextMesh>();
		
		if (text_mesh)		
		{
			DoLocalization ();
		}
	}

	void OnEnable()                             // Gets called every time the object is activated.
	{
        if (text_mesh)
        {
            DoLocalization();
        }
	}

    public static void DoAllLocalization()       // Gets called to translate all on scene localized texts
    {
        LocalizeText [] localizedTextObjs = (LocalizeText[]) GameObject.FindObjectsOfType(typeof(LocalizeText));
		
        for (int i = 0; i < localizedTextObjs.Length; i++) 
        {
            localizedTextObjs[i].DoLocalization();
        }
    }

    // Generate the propper string
    // Strings get read in the form: "Here's my string"
    void DoLocalization()
    {	
		if (text_mesh)
		{
			// The mesh's current text is used as the lookup key, so changing the text to a new key
			// relocalizes it.
			string localize_value = LocalizationManager.GetText(text_mesh.text);
			if (!string.IsNullOrEmpty(localize_value))
			{
				// A positive paragraphLength leaves the text unchanged.
				if (paragraphLength <= 0f)  // assume static string 
				{
					text_mesh.text = localize_value;
				}
			}
			lastText = text_mesh.text;
		}
		else
		{
            Debug.LogWarning (":LOCALIZATION MANAGER: " + name + " -> no LOC");
		}
    }

    private void Update()
    {
        // Any text change, including one made by code, triggers another lookup.
        if (text_mesh && text_mesh.text != lastText) DoLocalization();
	} 
}
