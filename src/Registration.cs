/*
 * Checks a license with a server and reloads the Registration scene when the reply reports
 * success. It works the same way as ActivateLicense: the verify handler starts a coroutine that
 * posts product values from PlayerPrefs and parses the JSON reply. The free-license handler fills
 * the input field with a new GUID, but the form never includes that field.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Registration : MonoBehaviour {

    public InputField txtLicense;
    
	// Use this for initialization
	void Start () {
        
    }
	
	// Update is called once per frame
	void Update () {
		
	}

    public void onBackButtonPressed()
    {
        Debug.Log("onBackButtonPressed");
    }

    public void onFreeLicenseButtonPressed()
    {
        Debug.Log("onBackButtonPressed");
        // The default GUID format is 36 characters: 32 hex digits and 4 hyphens.
        txtLicense.text = string.Empty + System.Guid.NewGuid();
    }

    public void onVerifyLicenseButtonPressed()
    {
        Debug.Log("onVerifyLicenseButtonPressed");

        StartCoroutine(PostDataToVerifyLicense());
    }

    IEnumerator PostDataToVerifyLicense()
    {
        Debug.Log("PostDataToFreeLicense!");


        WWWForm form = new WWWForm();
        // FreeLicense.Start writes these keys. If it never ran, GetString returns defaults and the
        // fields are sent empty.
        form.AddField("product_permalink", PlayerPrefs.GetString("product_permalink"));
        form.AddField("platform", PlayerPrefs.GetString("platform"));
        form.AddField("product_name", PlayerPrefs.GetString("product_name"));
        form.AddField("source", "app");
        form.AddField("version", PlayerPrefs.GetString("version"));

        string url = "";

        UnityWebRequest www = UnityWebRequest.Post(url, form);
        www.chunkedTransfer = false;
        // The code below runs on a later frame, after the request has completed.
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



            // Success is read from the top-level "success" flag, and the status code is only
            // logged. The scene loaded on success is Registration itself, which is also the scene
            // FreeLicense's back button opens.
            if (node["success"] == true)
            {
                SceneManager.LoadScene("_app/Scenes/Registration");
            }
        }
    }
}
