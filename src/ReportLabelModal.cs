/*
 * Builds a modal with one label toggle per requested label and reports which ones were checked.
 * Show clones the button prefab for each label, records which toggle stands for which label, fades
 * the panel in and keeps the callback. OnAffirmative fills lastLabelsSelected from the checked
 * toggles, removes the buttons and then runs the callback. OnCancel removes the buttons and pops
 * the current game mode without calling back.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

/// <summary>
/// Pop-up window allowing kind words collector to report a profane comment submitted elsewhere
/// </summary>

public class ReportLabelModal : MonoBehaviour
{
    public delegate void ModalDelegate();

    public CanvasGroup topCanvasGroup;

    ModalDelegate affirmativeCallback;

    public GameObject buttonPrefab;
    public GameObject buttonsParent;

    public List<GameObject> buttons;

    public List<string> lastLabelsSelected = new List<string>();

    public Dictionary<Toggle, string> toggleStringPairs = new Dictionary<Toggle, string>();

    public void Show(List<string> requestLabels, ModalDelegate onAffirmative)
    {
        toggleStringPairs.Clear();
        // The template is switched on only while cloning, so every copy starts active; it is
        // switched off again below.
        buttonPrefab.SetActive(true);

        foreach (var label in requestLabels)
        {

            var button = Instantiate(buttonPrefab);
            toggleStringPairs.Add(button.GetComponentInChildren<Toggle>(), label);
            //add all labels, which is the list of possible labels for each response
            button.transform.SetParent(buttonsParent.transform);
            button.GetComponentInChildren<TextMeshProUGUI>().SetText(label);
            // SetParent keeps world scale by default, which can change the clone's local scale
            // under the canvas, so local scale is reset to 1.
            button.transform.localScale = new Vector3(1, 1, 1);
            buttons.Add(button);
        }

        buttonPrefab.SetActive(false);

        //Display this panel
        GameManager.instance.canvasGroupFader.In(topCanvasGroup, 0);

        affirmativeCallback = onAffirmative;
    }

    public void OnAffirmative()
    {

        lastLabelsSelected.Clear();
        foreach (var kvp in toggleStringPairs)
        {
            if (kvp.Key.isOn)
            {
                lastLabelsSelected.Add(kvp.Value);
            }
        }

        foreach (var button in buttons)
        {
            Destroy(button);
        }

        buttons.Clear();

        GameManager.instance.canvasGroupFader.Out(topCanvasGroup, 0);
        affirmativeCallback();
    }

    public void OnCancel()
    {
        foreach (var button in buttons)
        {
            Destroy(button);
        }

        buttons.Clear();

        GameManager.instance.canvasGroupFader.Out(topCanvasGroup, 0);

        GameManager.instance.modes.Pop();
    }

}
