/*
 * Asks the server to send a one-time passcode to the email the user typed, then opens the OTP
 * scene when the reply's status code is "ok". The button handler starts a coroutine that posts the
 * stored instance id and the email. License must already have saved that id in PlayerPrefs. A
 * network or HTTP error, or any other status, is only logged and the user stays on this screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Email : MonoBehaviour {

    public InputField txtEmail;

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

    public void onGetOTPButtonPressed()
    {
        Debug.Log("onGetOTPButtonPressed");

        StartCoroutine(PostDataToGetOTP());
    }

    IEnumerator PostDataToGetOTP()
    {
        Debug.Log("PostDataToGetOTP!");

        WWWForm form = new WWWForm();

        form.AddField("instance_uuid", PlayerPrefs.GetString("instance_uuid"));
        form.AddField("email", txtEmail.text.ToLower());

        string url = "https://k.evdalix.example/v2/generate_otp.php";

        using UnityWebRequest www = UnityWebRequest.Post(url, form);
        www.chunkedTransfer = false;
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



            // Only the exact string "ok" moves on. Any other code, or a reply without one, leaves
            // the scene unchanged.
            if (node["status"]["code"] == "ok")
            {
                SceneManager.LoadScene("_app/Scenes/OTP");
            }
        }
    }
}
