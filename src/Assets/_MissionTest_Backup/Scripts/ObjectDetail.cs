/*
 * Enables only the renderers of the chosen LOD group. A non-zero UniqueLODForAll pins group 0: -1
 * means it is shown on the next UseLOD call, and 1 means it is showing until Hide.
 */
using System;
using UnityEngine;

public class ObjectDetail : MonoBehaviour
{
    public LevelLOD[] LevelsLOD;
    [Space(5f)]
    public int UniqueLODForAll;

    public void UseLOD(int levelLOD)
    {
        if (UniqueLODForAll == 0)
        {
            // An index outside the array hides every group.
            for (int i = LevelsLOD.Length - 1; i >= 0; i--)
            {
                LevelsLOD[i].ShowHide(i == levelLOD);
            }
        }
        else if (UniqueLODForAll == -1)
        {
            LevelsLOD[0].ShowHide(true);
            UniqueLODForAll = 1;
        }
    }

    public void Hide()
    {
        for (int i = LevelsLOD.Length - 1; i >= 0; i--)
        {
            LevelsLOD[i].ShowHide(false);
        }
        if (UniqueLODForAll == 1)
        {
            UniqueLODForAll = -1;
        }
    }

    [Serializable]
    public sealed class LevelLOD
    {
        public Renderer[] Renderers;

        public void ShowHide(bool show)
        {
            foreach (Renderer r in Renderers)
            {
                r.enabled = show;
            }
        }
    }
}
