/*
 * Starts the game's state machine. Start registers five states, then yields each frame until the
 * UI singleton reports Initialized, loads settings, and enters InitializationState with the chosen
 * camera type. Update forwards to the state controller. The controller is created before the first
 * yield, so Update never sees it null.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Xml;
using System.Collections.Generic;

public class GamePump : MonoBehaviour
{
    [SerializeField]
    CameraType _cameraType = CameraType.standard;

    StateController _stateController;

    #region Properties

    public bool Mirror { get; set; }
    public string Camera { get; set; }

    #endregion

    public enum CameraType
    {
        standard,
        vr,
        both
    }

    IEnumerator Start()
    {
        _stateController = new StateController();
        _stateController.RegisterState(new TitleState());
        _stateController.RegisterState(new InitializationState());
        _stateController.RegisterState(new DrivingState());
        _stateController.RegisterState(new TowingState());
        _stateController.RegisterState(new EndOfRunState());

        while (MonoSingleton<UIController>.Instance.Initialized == false)
        {
            yield return false;
        }

        LoadSettings();
        _stateController.ChangeState<InitializationState>(new Dictionary<string, string> { {"cameratype", Camera} });
    }

    void Update()
    {
        _stateController.Update();
    }

    /// <summary>
    /// Defaults come from the inspector camera type with mirroring off and are kept if settings.xml
    /// is absent. The file is read from the working directory, and a null XmlResolver stops
    /// external resources from being fetched.
    /// </summary>
    void LoadSettings()
    {
        // Defaults if we don't have a settings file
        Mirror = false;
        Camera = _cameraType.ToString();

        if (!File.Exists("settings.xml"))
            return;

        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
        xmlDoc.Load("settings.xml");

        var children = xmlDoc.ChildNodes;
        for (int i = 0; i < children.Count; ++i)
        {
            var xmlNode = children.Item(i);
            // Only children of a top-level dbvr element count. A mirror value that bool.Parse
            // rejects throws, so the initial state change in Start is never reached. The camera
            // value is taken as given, and other node names are only logged.
            if (xmlNode.Name == "dbvr")
            {
                var vrSettings = xmlNode.ChildNodes;
                for (int j = 0; j < vrSettings.Count; ++j)
                {
                    var settingNode = vrSettings.Item(j);
                    switch (settingNode.Name)
                    {
                        case "mirror":
                            Mirror = bool.Parse(settingNode.InnerText);
                            break;

                        case "camera":
                            Camera = settingNode.InnerText;
                            break;

                        default:
                            Debug.Log("Failed parsing node: " + settingNode.ToString());
                            break;
                    }
                }
            }
        }

    }
}
