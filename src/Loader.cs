/*
 * Compares the host of the URL the player was loaded from with allowedDomains, and loads scene
 * index 1 only if one matches; otherwise it shows the rejected URL on the failure text.
 */
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;

public class Loader : MonoBehaviour
{
    [SerializeField] private string[] allowedDomains;
    [SerializeField] private TextMeshPro failure;    

    void Awake()
    {
	    failure.gameObject.SetActive(false);
    }
	
	private void Start () 
	{
		// With an empty allowedDomains array nothing matches, so the failure text is shown even
		// when the URL is empty.
		bool isValid = false;	
		for(int i = 0; i < allowedDomains.Length; i++)	
		{
			if(CheckIsDomainIsValid(allowedDomains[i]))	
			{		
				isValid = true;	
				break;	
			}		
		}	
		if(isValid)	
		{		
			SceneManager.LoadScene(1);	
		}	
		else	
		{			
			failure.gameObject.SetActive(true);			
			failure.text = "Unauthorized host: \n" + Application.absoluteURL;
		}	
	}	

    private bool CheckIsDomainIsValid(string lockToSite)
    {
        var u = Application.absoluteURL;

        // An empty URL counts as a match for every entry.
        if (string.IsNullOrEmpty(u)) { return true; }

        u = u.Replace("http://", string.Empty);
		u = u.Replace("https://", string.Empty);

		string[] parts = u.Split('/');		

		if (parts[0] != lockToSite)
        {
            return false;
        }
        return true;
    }
}
