/*
 * Shows one log line by setting the message text and its colour.
 */
using TMPro;
using UnityEngine;

public class LogItem : MonoBehaviour
{

    [SerializeField]
    TMP_Text textMessage;

    public void Initialized(string text, Color color)
    {

        textMessage.text = text;
        textMessage.color = color;
    }

}
