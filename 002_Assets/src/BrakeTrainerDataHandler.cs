/*
 * Feeds values between 0 and 1 to a GraphHandler line on every physics step. In test mode, Start
 * fills trainerData with a clamped random walk and turns on play. FixedUpdate then takes one of
 * two paths. When dataHandlerType is true, it slides a window the width of the graph across
 * trainerData. When it is false, it appends one sample near 0.5 to shownData and keeps only about
 * half the graph's points. Each time, each entry of shownData is drawn at its own index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class BrakeTrainerDataHandler : MonoBehaviour
{
    public List<float> trainerData = new List<float>();
    public List<float> shownData = new List<float>();

    public float randomTestNumberOfValues = 900;
    float currentValue;
    public float testValueMaxDeviancePerRandom;
    bool testDirection;

    int minStepsBetweenTestDirectionChanges = 5;
    int maxStepsBetweenTestDirectionChanges = 120;

    int stepsBetweenTestDirectionChanges;

    public bool test;
    public bool play;
    public bool dataHandlerType;

    public int playIndex;
    int playIndexOffset;

    public int graphIndex;
    public GraphHandler graphHandler;

    void Start()
    {
        if (test)
        {
            GenerateRandomTestData();
            play = true;
            if (!dataHandlerType)
            {
                // Pre-fills the rolling graph with zeros so it starts at full length; with 100
                // line positions, getMaxGraphIndex is 99 and 99 / 2 = 49 zeros are added.
                for (int i = 0; i < (graphHandler.getMaxGraphIndex() / 2); i++)
                {
                    shownData.Add(0f);
                }
            }
            
        }
    }

    void FixedUpdate()
    {
        if (play)
        {
            if (dataHandlerType)
            {
                RunData();
            }
            else
            {
                RunDataPlayer(Random.Range(0.49f, 0.51f));
            }
        }
    }

    public void PlaytrainerData()
    {
        playIndex = 0;
    }

    void GenerateRandomTestData()
    {
        trainerData.Clear();
        currentValue = 0f;
        // The integer overload of Random.Range excludes its maximum, so a run lasts 5 to 119 steps
        // before the direction flips.
        stepsBetweenTestDirectionChanges = Random.Range(minStepsBetweenTestDirectionChanges, maxStepsBetweenTestDirectionChanges);

        for (int i = 0; i < randomTestNumberOfValues; i++)
        {
            if (testDirection)
            {
                currentValue = currentValue + Random.Range(0, testValueMaxDeviancePerRandom);
            }
            else
            {
                currentValue = currentValue + Random.Range(0, -testValueMaxDeviancePerRandom);
            }

            // Clamping keeps every generated value inside the 0..1 range the graph expects.
            if (currentValue < 0f)
            {
                currentValue = 0f;
            }
            else if(currentValue > 1f)
            {
                currentValue = 1f;
            }

            stepsBetweenTestDirectionChanges--;
            if (stepsBetweenTestDirectionChanges <= 0)
            {
                stepsBetweenTestDirectionChanges = Random.Range(minStepsBetweenTestDirectionChanges, maxStepsBetweenTestDirectionChanges);
                testDirection = !testDirection;
            }

            trainerData.Add(currentValue);
        }
    }

    void RunData()
    {
        shownData.Clear();

        // Copies getMaxGraphIndex() + 1 values, one per line position, so trainerData must hold
        // that many values past playIndex.
        for (int i = 0; i <= graphHandler.getMaxGraphIndex(); i++)
        {
            shownData.Add(trainerData[i + playIndex]);
        }

        // The last valid start is Count - 1 - max. With 900 values and max 199, the wrap happens
        // at playIndex 700, whose window reads values 700..899.
        if (playIndex >= trainerData.Count - 1 - graphHandler.getMaxGraphIndex())
        {
            playIndex = 0;
        }
        else
        {
            playIndex++;
        }

        for (int j = 0; j < shownData.Count; j++)
        {
            graphHandler.SetGraphPositionFromNormalizedValue(j, shownData[j]);
        }
    }

    void RunDataPlayer(float input){
        
        shownData.Add(input);

        // Drops the oldest sample once the count passes half the graph, so the line scrolls left
        // and only its left half is drawn.
        if(shownData.Count > graphHandler.getMaxGraphIndex() / 2){
            shownData.RemoveAt(0);
        }
        for (int j = 0; j < shownData.Count; j++)
        {
            graphHandler.SetGraphPositionFromNormalizedValue(j, shownData[j]);
        }
    }
}
