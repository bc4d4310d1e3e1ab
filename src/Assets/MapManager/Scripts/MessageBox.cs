/*
 * Shows status text in a UI Text. The static ShowMessage searches the scene for a MessageBox on
 * every call and does nothing if none exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessageBox : MonoBehaviour
{
    [SerializeField] private Text mainMessage;
	public void DisplayMessage(string msg)
    {
        mainMessage.text = msg;
    }

    public static void ShowMessage(string msg)
    {
        MessageBox box = FindObjectOfType<MessageBox>();
        if(box != null)
        {
            box.DisplayMessage(msg);
        }
    }
}
