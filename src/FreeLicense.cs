/*
 * Writes fixed product values to PlayerPrefs when the scene starts. On submit it posts those
 * values with the typed name and email to the free-license endpoint, and it loads the Registration
 * scene when the reply reports success. Start must run before the submit coroutine reads the
 * values. ActivateLicense and Registration read the same keys, so this scene has to have run for
 * their forms to carry product data. The back button also goes to Registration.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;



public class FreeLicense : MonoBehaviour {


    public InputField txtName;
    public InputField txtEmail;

    private const string STATUS_CODE_INVALID_REQUEST = "STATUS_CODE_INVALID_REQUEST";
    private const string STATUS_CODE_NOT_FOUND = "STATUS_CODE_NOT_FOUND";
    private const string STATUS_CODE_OK = "STATUS_CODE_OK";

    string FREE_LICENSE_KEY_URL = "https://k.evdalix.example/v1/generate-unity.php?token=YOUR_TOKEN_HERE";

    // Use this for initialization
    void Start () {

        // These keys are overwritten every time this scene starts, so they always hold these fixed
        // values, not anything entered by the user.
        PlayerPrefs.SetString("product_permalink", "evdalix-utm-builder");
        PlayerPrefs.SetString("platform", "win");
        PlayerPrefs.SetString("product_name", "Evdalix UTM Builder");
        PlayerPrefs.SetString("version", "1.0");
    }
	
	// Update is called once per frame
	void Update () {
		
	}

    public void onBackButtonPressed()
    {
        Debug.Log("onBackButtonPressed");
        SceneManager.LoadScene("_app/Scenes/Registration");
    }

    public void onSubmitButtonPressed()
    {
        StartCoroutine(PostDataForFreeLicense());
    }

    IEnumerator PostDataForFreeLicense()
    {
        Debug.Log("PostDataForFreeLicense!");

        WWWForm form = new WWWForm();
        form.AddField("product_permalink", PlayerPrefs.GetString("product_permalink"));
        form.AddField("platform", PlayerPrefs.GetString("platform"));
        form.AddField("product_name", PlayerPrefs.GetString("product_name"));
        // Name and email are sent exactly as typed. They are not lowercased or trimmed, unlike the
        // email in the Email scene.
        form.AddField("full_name", txtName.text);
        form.AddField("email", txtEmail.text);
        form.AddField("source", "app");
        form.AddField("version", PlayerPrefs.GetString("version"));

        string url = FREE_LICENSE_KEY_URL;

        UnityWebRequest www = UnityWebRequest.Post(url, form);
        www.chunkedTransfer = false;
        // The request runs across frames. The response is only read after it finishes.
        yield return www.SendWebRequest();
        Debug.Log("Response:" + www.downloadHandler.text);

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            Debug.Log("Form upload complete!");


            SimpleJSON.JSONNode node = SimpleJSON.JSON.Parse(www.downloadHandler.text);

            Debug.Log("message : " + node["status"]["message"]);
            Debug.Log("code : " + node["status"]["code"]);



            // Success comes from the top-level "success" flag. The status message and code are
            // logged but never decide the outcome.
            if (node["success"] == true)
            {
                SceneManager.LoadScene("_app/Scenes/Registration");
            }
        }
    }
}
