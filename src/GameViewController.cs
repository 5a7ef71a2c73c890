/*
 * Resizes the game window to device resolutions or aspect ratios and saves screenshots of it. Keys
 * 1–6 pick a device and capture one shot, key 0 starts a coroutine that captures every device in
 * landscape and then portrait, and Left Shift toggles portrait. UpdateGameView applies the fields
 * selectedDeviceModel, selectedDeviceAspect, makePortrait and the custom size, and
 * CreateScreenshots waits for the window to reach each size and each file to appear before moving
 * on. OnGUI draws a progress bar from totalFiles and madeScreenshots while that run is active.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public class GameViewController : MonoBehaviour
{

    private const int borderSize = 17;
    private int previousDeviceModel;
    private int previousDeviceAspect;

    private string screenshotFileName;

    private bool needToDrawGUI = false;
    public int customDeviceWidth;
    public int customDeviceHeight;
    public int selectedDeviceAspect;
    /// <summary>
    /// Entries 0 and 1 of both arrays have no dictionary entry, so choosing them leaves the size
    /// from earlier steps in UpdateGameView.
    /// </summary>
    public string[] deviceModelOptions = { "NONE", "ASPECT_SELECTED", "XPERIA_Z2_RESOLUTION", "LG_G3_RESOLUTION", "GALAXY_S3_RESOLUTION", "NEXUS_10_RESOLUTION", "NEXUS_7_RESOLUTION", "NEXUS_4_RESOLUTION", "SAMSUNG_GALAXY_TAB_4_7_INCH_RESOLUTION", "SONY_XPERIA_Z4_10_INCH_RESOLUTION" };
    public string[] deviceAspectOptions = { "NONE", "DEVICE_SELECTED", "ASPECT_3X2", "ASPECT_16X10", "ASPECT_4X3", "ASPECT_16X9", "ASPECT_5X3" };
    public int selectedDeviceModel;
    public string deviceModelName = string.Empty;
    public string deviceAspectName = string.Empty;

    public bool makePortrait;
    /// <summary>
    /// Scales an aspect into pixels: ASPECT_16X9 with 10 gives 160 x 90.
    /// </summary>
    public int aspectMultiplier = 10;

    int totalFiles = 0;
    int madeScreenshots = 0;

    void Start()
    {
        SetBaseValues();
        UpdateGameView();
    }
    
    private void DrawQuad(Rect position, Color color)
    {
        // A fresh 1x1 texture is filled with the color and set as the shared box background for
        // this one draw, then destroyed.
        Texture2D texture = new Texture2D(1, 1);
        texture.SetPixel(0, 0, color);
        texture.Apply();
        GUI.skin.box.normal.background = texture;
        GUI.Box(position, GUIContent.none);
        Destroy(texture);
    }

    void OnGUI()
    {
        if (needToDrawGUI)
        {
            DrawQuad(new Rect(Screen.width / 2, Screen.height / 2, 200, 50), new Color(0.5f, 0.33f, 0.2f));
            // The bar can grow to 190 px inside the 200 px box with 5 px margins; with 16 files
            // and 8 made it is 95 px wide.
            float progressmade = (190f / totalFiles) * madeScreenshots;
            DrawQuad(new Rect(Screen.width / 2 + 5, Screen.height / 2 + 5, progressmade, 40), new Color(1f, 1f, 1f));
        }
    }
    void Update()
    {
        // Keys 1–6 map to device indices 2–7; indices 8 and 9 are captured only by the full run.
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            selectedDeviceModel = 2;
            UpdateGameView();
            TakeScreenshot();
        }
        else if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            selectedDeviceModel = 3;
            UpdateGameView();
            TakeScreenshot();
        }
        else if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            selectedDeviceModel = 4;
            UpdateGameView();
            TakeScreenshot();
        }
        else if (Input.GetKeyDown(KeyCode.Alpha4))
        {
            selectedDeviceModel = 5;
            UpdateGameView();
            TakeScreenshot();
        }
        else if (Input.GetKeyDown(KeyCode.Alpha5))
        {
            selectedDeviceModel = 6;
            UpdateGameView();
            TakeScreenshot();
        }
        else if (Input.GetKeyDown(KeyCode.Alpha6))
        {
            selectedDeviceModel = 7;
            UpdateGameView();
            TakeScreenshot();
        }
        else if (Input.GetKeyDown(KeyCode.Alpha0))
        {
            TakeScreenshotsForAllResolutions();
        }
        else if (Input.GetKeyDown(KeyCode.LeftShift))
        {
            // Only flips the flag; the window changes at the next UpdateGameView.
            makePortrait = !makePortrait;
        }
    }

    void OnApplicationQuit()
    {
    }

    /// <summary>
    /// Later steps override earlier ones: a known aspect beats a known device, which beats a custom
    /// size, and the 100 x 100 default is used if none apply. Both selected indices must lie within
    /// their arrays.
    /// </summary>
    public void UpdateGameView()
    {
        deviceModelName = deviceModelOptions[selectedDeviceModel];
        deviceAspectName = deviceAspectOptions[selectedDeviceAspect];
        int width = 100;
        int height = 100;

        if (customDeviceWidth != 0 && customDeviceHeight != 0)
        {
            width = customDeviceWidth;
            height = customDeviceHeight;
        }
        if (deviceModelName != string.Empty && RESOLUTION_BY_NAME.ContainsKey(deviceModelName))
        {
            width = (int)RESOLUTION_BY_NAME[deviceModelName].x;
            height = (int)RESOLUTION_BY_NAME[deviceModelName].y;
        }
        if (deviceAspectName != string.Empty && ASPECT_BY_NAME.ContainsKey(deviceAspectName))
        {
            width = (int)ASPECT_BY_NAME[deviceAspectName].x * aspectMultiplier;
            height = (int)ASPECT_BY_NAME[deviceAspectName].y * aspectMultiplier;
        }
        if (makePortrait)
        {
            // Swaps width and height without a temporary: 1920 x 1080 gives product 2073600, then
            // height 2073600 / 1080 = 1920 and width 2073600 / 1920 = 1080.
            width *= height;
            height = width / height;
            width = width / height;
        }
        Screen.SetResolution(width, height, false);
    }

    public void TakeScreenshot(string additionalName = "")
    {
        string nonEditorAddition = Application.dataPath + "/";
        
        var array = Application.dataPath.Split('/');

        // The second-to-last segment of dataPath, the folder that contains the data folder.
        string parentFolderName = array[array.Length - 2];

        Debug.LogError(parentFolderName);

        // Only the folder name and timestamp have '/', ':' and spaces replaced, so the
        // "folder/name" passed in by CreateScreenshots keeps its slash and the file lands in that
        // subfolder.
        screenshotFileName = nonEditorAddition + additionalName + "_" + (parentFolderName + System.DateTime.Now.ToString()).Replace("/", "_").Replace(":", "_").Replace(" ", "_") + ".png";
        Debug.Log("Screenshot was made. File name:" + screenshotFileName);
        // The file is written later, not during this call, so CreateScreenshots polls for it
        // before moving on.
        Application.CaptureScreenshot(screenshotFileName);
    }

    public void TakeScreenshotsForAllResolutions()
    {
        StartCoroutine("CreateScreenshots");
    }

    IEnumerator CreateScreenshots()
    {
        // A timestamped folder name, with the same character replacements as file names, keeps
        // each run's shots apart.
        string path = ("Screenshots" + System.DateTime.Now.ToString()).Replace("/", "_").Replace(":", "_").Replace(" ", "_");
        string nonEditorAddition = Application.dataPath + "/";
        System.IO.Directory.CreateDirectory(nonEditorAddition + path);
        // Aspect 0 and landscape are forced so each device's own resolution decides the window
        // size.
        selectedDeviceAspect = 0;
        makePortrait = false;

        // One landscape and one portrait shot per real device: with 10 options, 2 * 8 = 16.
        totalFiles = 2 * (deviceModelOptions.Length - 2);

        for (int i = 2; i < deviceModelOptions.Length; i++)
        {
            selectedDeviceModel = i;
            UpdateGameView();
            string additionalName = makePortrait ? deviceModelName + "_portrait" : deviceModelName;

            madeScreenshots = i - 2;

            needToDrawGUI = true;

            while (true)
            {
                Vector2 vec = RESOLUTION_BY_NAME[deviceModelName];
                // SetResolution does not take effect at once, so this polls every second until the
                // screen reports the device size, swapped for portrait; && binds tighter than ||,
                // giving two alternatives.
                if ((Screen.width == vec.x && Screen.height == vec.y) && !makePortrait || makePortrait && (Screen.width == vec.y && Screen.height == vec.x))
                {
                    TakeScreenshot(path + "/" + additionalName);
                    break;
                }
                yield return new WaitForSeconds(1f);
            }
            while (true)
            {
                // Waits for the capture just requested to reach disk so the next resize does not
                // change the image.
                if (System.IO.File.Exists(screenshotFileName))
                {
                    break;
                }
                yield return new WaitForSeconds(0.2f);
            }
        }
        makePortrait = true;

        for (int i = 2; i < deviceModelOptions.Length; i++)
        {
            selectedDeviceModel = i;
            UpdateGameView();
            string additionalName = makePortrait ? deviceModelName + "_portrait" : deviceModelName;

            // Continues the count after the landscape pass: with 10 options, i = 2 gives 8, the
            // number already made.
            madeScreenshots = (deviceModelOptions.Length - 4) + i;

            needToDrawGUI = true;

            while (true)
            {
                Vector2 vec = RESOLUTION_BY_NAME[deviceModelName];
                if ((Screen.width == vec.x && Screen.height == vec.y) && !makePortrait || makePortrait && (Screen.width == vec.y && Screen.height == vec.x))
                {
                    TakeScreenshot(path + "/" + additionalName);
                    break;
                }
                yield return new WaitForSeconds(1f);
            }
            while (true)
            {
                if (System.IO.File.Exists(screenshotFileName))
                {
                    break;
                }
                yield return new WaitForSeconds(0.2f);
            }
        }
        needToDrawGUI = false;
    }

    /// <summary>
    /// Static maps filled by SetBaseValues in Start; keys must match the option strings exactly.
    /// </summary>
    private static Dictionary<string, Vector2> RESOLUTION_BY_NAME = new Dictionary<string, Vector2>();
    private static Dictionary<string, Vector2> ASPECT_BY_NAME = new Dictionary<string, Vector2>();

    private void SetBaseValues()
    {
        RESOLUTION_BY_NAME["XPERIA_Z2_RESOLUTION"] = new Vector2(1920, 1080);
        RESOLUTION_BY_NAME["LG_G3_RESOLUTION"] = new Vector2(2560, 1440);
        RESOLUTION_BY_NAME["GALAXY_S3_RESOLUTION"] = new Vector2(1280, 720);
        RESOLUTION_BY_NAME["NEXUS_10_RESOLUTION"] = new Vector2(2560, 1600);
        RESOLUTION_BY_NAME["NEXUS_7_RESOLUTION"] = new Vector2(1920, 1200);
        RESOLUTION_BY_NAME["NEXUS_4_RESOLUTION"] = new Vector2(1280, 768);
        RESOLUTION_BY_NAME["SAMSUNG_GALAXY_TAB_4_7_INCH_RESOLUTION"] = new Vector2(1280, 800);
        // Two devices share 2560 x 1600, so their screenshots are the same size.
        RESOLUTION_BY_NAME["SONY_XPERIA_Z4_10_INCH_RESOLUTION"] = new Vector2(2560, 1600);

        ASPECT_BY_NAME["ASPECT_3X2"] = new Vector2(3, 2);
        ASPECT_BY_NAME["ASPECT_16X10"] = new Vector2(16, 10);
        ASPECT_BY_NAME["ASPECT_4X3"] = new Vector2(4, 3);
        ASPECT_BY_NAME["ASPECT_16X9"] = new Vector2(16, 9);
        ASPECT_BY_NAME["ASPECT_5X3"] = new Vector2(5, 3);
    }
}
