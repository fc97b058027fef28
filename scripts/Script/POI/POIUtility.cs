using System;
using Script.IHM;
using UnityEngine;
using Script.IHM.WheelBrowser;
using Script.IHM.WheelBrowser.NewWheel;
using Sirenix.Serialization;
using UnityEngine.Networking;

namespace Script.POI
{
    // Delegate to get a texture depending on the browser type
    public delegate Texture2D TextureGetterDelegate();  
}
