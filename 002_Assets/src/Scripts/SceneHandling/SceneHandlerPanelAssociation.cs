/*
 * Inspector data that maps a content panel GameObject to the panel objects it hosts, each tagged
 * with a PanelTypes value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SceneHandlerPanelAssociation
{
    [SerializeField]
    public GameObject contentPanel;
    [SerializeField]
    public List<SceneHandlerPanelAssociationType> associations;
}

[Serializable]
public class SceneHandlerPanelAssociationType
{
    [SerializeField]
    public PanelTypes panelType;
    
    [SerializeField]
    public GameObject panelObject;
}
