/*
 * Opens web addresses through the platform handler: at Start it subscribes LaunchURL to a
 * serialized set of UI identifier matches, so matched strings reach Application.OpenURL.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;

using Race_Hub_Scripts.Services;

public class LaunchURLUtil : ServicesAndManagers.SingletonMonoBehaviour<LaunchURLUtil>
{
    public static string websiteRacehubURL = "https://www.vendor.example/renrotor/racehub/";
    public static string websiteRacehubDownloadURL = "https://www.vendor.example/renrotor/racehub/";

    [SerializeField]
    private UIIdentifierMatches<string> UIIdentifierURLS = new UIIdentifierMatches<string>();

    void Start()
    {
        UIIdentifierURLS.Subscribe(LaunchURL);
    }

    /// <summary>
    /// Static and independent of Instance, so callers can open an address without the singleton
    /// existing.
    /// </summary>
    public static void LaunchURL(string url)
    {
        Application.OpenURL(url);
    }
}
