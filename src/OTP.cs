/*
 * Checks the passcode the user typed against the server for this instance. On an "ok" status it
 * stores the returned user id and instance token, then opens the builder scene. License.Start
 * reads those two values on later launches to decide whether to skip the email and passcode steps.
 * Back returns to the Email scene, and any other result is only logged.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class OTP : MonoBehaviour {

    public InputField txtOTP;
    
	// Use this for initialization
	void Start () {
        
    }
	
	// Update is called once per frame
	void Update () {
		
	}

    public void onBackButtonPressed()
    {
        Debug.Log("onBackButtonPressed");
        SceneManager.LoadScene("_app/Scenes/Email");
    }

    public void onVerifyOTPButtonPressed()
    {
        Debug.Log("onGetOTPButtonPressed");

        StartCoroutine(PostDataToVerifyOTP());
        
    }

    IEnumerator PostDataToVerifyOTP()
    {
        Debug.Log("PostDataToVerifyOTP!");

        WWWForm form = new WWWForm();

        // This is the same instance id sent with the email request, so the server can link the
        // passcode to that request.
        form.AddField("instance_uuid", PlayerPrefs.GetString("instance_uuid"));
        // The passcode is sent as typed, with no trimming or format check.
        form.AddField("otp", txtOTP.text);

        string url = "https://k.evdalix.example/v2/verify_otp.php";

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



            // Only the exact status "ok" stores anything. A wrong passcode leaves the user here to
            // try again.
            if (node["status"]["code"] == "ok")
            {

                Debug.Log("user_uuid : " + node["user_uuid"]);

                // Both values are written before the scene change. License treats an empty user id
                // as not signed in, and it sends the token for verification.
                PlayerPrefs.SetString("user_uuid", node["user_uuid"]);
                PlayerPrefs.SetString("instance_token", node["instance_token"]);
               
                
                SceneManager.LoadScene("_app/Scenes/UTM Builder");
            }
        }
    }
}
