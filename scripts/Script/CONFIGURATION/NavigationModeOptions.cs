/*
 * Fills navMode with the names of the first four MoveManager.MovementMode values, cast from 0 to
 * 3. Each UpdateOptions call appends them again.
 */
namespace Script.CONFIGURATION {
using System.Collections.Generic;
using UnityEngine;

public class NavigationModeOptions
{
    int length = 4;
    public List<string> navMode = new List<string>();
    
    public void UpdateOptions()
    {
        for (int i = 0; i < length; i++)
        {
            navMode.Add(((global::Script.UserMovement.MoveManager.MovementMode)i).ToString());
        }
    }
}
        }
