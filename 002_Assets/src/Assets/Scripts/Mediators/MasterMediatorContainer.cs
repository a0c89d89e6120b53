/*
 * Unity component that holds an IMasterMediator reference in a public field, so other objects can
 * reach it.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mediators
{
    [Serializable]
    public class MasterMediatorContainer : MonoBehaviour
    {
        public IMasterMediator masterMediator;
    }
    
}
