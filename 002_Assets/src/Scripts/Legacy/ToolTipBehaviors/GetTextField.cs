/*
 * Copies a label's current text into buttonName at Start and whenever GetStringName runs.
 */
using UnityEngine;
using TMPro;

public class GetTextField : MonoBehaviour
{
    public TextMeshProUGUI textfield;
    public string buttonName;

    void Start ()
    {
        GetStringName();
    }
	
	public void GetStringName ()
    {
        buttonName = textfield.text;
    }
}
