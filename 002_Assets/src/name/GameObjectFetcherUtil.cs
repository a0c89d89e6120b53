/*
 * Returns whatever GameObject the supplied delegate produces, invoking it once.
 */
using System;
using UnityEngine;

namespace UtilsGeneric
{
    public static class GameObjectFetcherUtil
    {
        public static GameObject GetGameObject(Func<GameObject> fetcherFunc)
        {
            return fetcherFunc.Invoke();
        }
    }
}
