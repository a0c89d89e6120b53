/*
 * Switches between background objects with the arrow keys, keeping exactly one active and showing
 * its name in titleText. Start appends the children of backgroundHolder to the list, then shows
 * the entry at index 0.
 */
using System;
using System.Collections.Generic;
using MyBox;
using TMPro;
using UI;
using UnityEngine;

public class BackgroundSwapperTest : MonoBehaviour
{
    [SerializeField] private GameObject backgroundHolder;

    [SerializeField] private List<GameObject> backgrounds;
    private int currentIndex = 0;
    [SerializeField] private TextMeshProUGUI titleText;

    void Start()
    {
        foreach (Transform backgroundTransform in backgroundHolder.transform)
        {
            // Children are appended after any entries already assigned in the inspector.
            backgrounds.Add(backgroundTransform.gameObject);
        }

        SelectBackground(currentIndex);
    }

    // Update is called once per frame
    void Update()
    {
        // Right and Left only move the index; SelectBackground handles wrap-around at both ends.
        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            currentIndex++;
            SelectBackground(currentIndex);
        }
        
        else if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            currentIndex--;
            SelectBackground(currentIndex);
        }
    }

    /// <summary>
    /// Wrapping works on the currentIndex field. With three backgrounds, Right from 2 shows 0 and
    /// Left from 0 shows 2.
    /// </summary>
    private void SelectBackground(int index)
    {
        
        //Loop around the list.
        if (currentIndex  >= backgrounds.Count)
        {
            currentIndex = 0;
        }

        if (currentIndex < 0)
        {
            currentIndex = backgrounds.Count -1;
        }
        
        for (int i = 0; i < backgrounds.Count; i++)
        {
            // Every background other than the current one is deactivated.
            bool active = i == currentIndex;
            backgrounds[i].SetActive(active);

            if (active)
            {
                titleText.text = backgrounds[i].name;
            }
        }
    }
}
