/*
 * Runs the pause menu and an update prompt. At start it hides the menu and prompt, then fetches a
 * remote version string; if that differs from Application.version outside WebGL, the prompt shows
 * both versions. Accepting opens a platform-specific download and quits. Escape toggles pause via
 * Time.timeScale, but only while the prompt is hidden.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class updateScript : MonoBehaviour
{
    public GameObject updater;
    public Button yes, no;
    string download;
    WWW net;
    bool paused = false;
    public Button resume;
    public Button quit;
    public Button change;
    public Button howtoplay;
    public Text versions;
    public Text loading;
    // Start is called before the first frame update
    void Start()
    {
        // Hidden items are scaled to zero; Update checks the updater's scale to tell whether the
        // prompt is showing.
        updater.transform.localScale = Vector3.zero;
        resume.transform.localScale = Vector3.zero;
        quit.transform.localScale = Vector3.zero;
        change.transform.localScale = Vector3.zero;
        howtoplay.transform.localScale = Vector3.zero;
        StartCoroutine("readLatestVersion");
    }

    public void noClick(){
        updater.transform.localScale = Vector3.zero;
    }

    IEnumerator readLatestVersion() {
        net = new WWW("https://games.example/versions/ballcatch.txt");
        // Yielding the WWW waits for the request to finish; the loading text is then hidden
        // whether or not it failed.
        yield return net;
        loading.transform.localScale = Vector3.zero;
        if(net.error == null) {
            // Any textual difference, including stray whitespace in the fetched text, counts as an
            // update.
            if(net.text != Application.version && Application.platform != RuntimePlatform.WebGLPlayer) {
            versions.text = "Current version: " + Application.version + System.Environment.NewLine + "Latest version: " + net.text;
            updater.transform.localScale = Vector3.one;
            }
            Debug.Log(net.text);
        }
    }

    public void yesClick() {
        if(Application.platform == RuntimePlatform.Android) {
            download = "https://games.example/games/download/BallCatch_" + net.text + ".apk";
        }
        if(Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor) {
            // A data path containing BallCatch_Data leads to the installer download, otherwise to
            // the zip archive.
            if(!Application.dataPath.Contains("BallCatch_Data")) {
                download = "https://games.example/games/download/BallCatch%20" + net.text + "%20Windows.zip";
            }
            else {
                download = "https://games.example/games/download/BallCatch_" + net.text + "_setup.exe";
            }
        }
        Application.OpenURL(download);
        Application.Quit();
    }

    public void PauseGame()
    {
        if (paused == true)
        {
            Time.timeScale = 1;

            resume.transform.localScale = Vector3.zero;
            quit.transform.localScale = Vector3.zero;
            change.transform.localScale = Vector3.zero;
            howtoplay.transform.localScale = Vector3.zero;
            paused = false;
        }
        else
        {
            // A time scale of 0 halts physics, WaitForSeconds coroutines and deltaTime-based
            // movement, while Update still runs so Escape can resume.
            Time.timeScale = 0;

            resume.transform.localScale = Vector3.one;
            change.transform.localScale = Vector3.one;
            howtoplay.transform.localScale = Vector3.one;
            // Quit is never shown in WebGL builds.
            if (Application.platform != RuntimePlatform.WebGLPlayer) {
                quit.transform.localScale = Vector3.one;
            }
            
            paused = true;
        }

    }

    // Update is called once per frame
    void Update()
    {
        // Escape is ignored while the update prompt is visible.
        if(Input.GetKeyDown(KeyCode.Escape) && updater.transform.localScale == Vector3.zero) {
            PauseGame();
        }
    }
}
