using UnityEngine;
using System.Runtime;
using System.Runtime.InteropServices;
using System;

public class RenderTarget : MonoBehaviour
{
    [DllImport("DesertBusVR", EntryPoint = "CreateChildWindow")]
    public static extern bool CreateChildWindow(int width, int height);

    [DllImport("DesertBusVR", EntryPoint = "DestroyChildWindow")]
    public static extern bool DestroyChildWindow();

    [DllImport("DesertBusVR", EntryPoint = "SetNativeTexture")]
    public static extern void SetNativeTexture(System.IntPtr ptr);

    private bool firstPass = true;


    void Start()
    {
        bool result = CreateChildWindow(camera.targetTexture.width, camera.targetTexture.height);

        if (result == false)
        {
            Debug.LogError("Error creating child window");
        }
        else
        {
            Debug.Log("Created child window");
        }
    }

    void Update()
    {
        GameObject target = this.gameObject;

        if (firstPass)
        {
            // Send new camera to native plugin
            if (target != null)
            {
                SetNativeTexture(target.camera.targetTexture.GetNativeTexturePtr());
            }
            firstPass = false;
        }

        // Sync passenger view position with main window
        GameObject mainWindow = GameObject.Find("BusController(Clone)/OVRCameraController_DesertBus(Clone)/CenterEyeAnchor");
        if (target != null && mainWindow != null)
        {
            target.transform.position = mainWindow.transform.position;
            target.transform.rotation = mainWindow.transform.rotation;
        }
    }

    void OnPostRender()
    {
        // Issue a plugin event with arbitrary integer identifier.
        // The plugin can distinguish between different
        // things it needs to do based on this ID.
        // For our simple plugin, it does not matter which ID we pass here.
        GL.IssuePluginEvent(99);
    }

    void OnDestroy()
    {
        DestroyChildWindow();
    }
}
