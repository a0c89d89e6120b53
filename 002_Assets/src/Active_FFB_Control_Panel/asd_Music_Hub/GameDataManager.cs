/*
 * Keeps a single GameDataManager alive. Awake destroys the GameObject of any later duplicate.
 * Start resets GlobalData and GlobalSimData and then starts SimConnect, and quitting the
 * application stops SimConnect.
 */
using UnityEngine;
using Race_Hub_Scripts.Services.SimData;

public class GameDataManager : MonoBehaviour
{
    public static GameDataManager Instance { get; private set; }
    public bool enableGameData;

    void Awake()
    {
        SingletonInstanceCheck();
  
    }

    void Start()
    {
        GlobalData.Initialize();
        GlobalSimData.Clear();

        SimConnect.Start();
    }

    void SingletonInstanceCheck()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    private void OnApplicationQuit()
    {
        SimConnect.Stop();
    }
}
