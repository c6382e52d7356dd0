/*
 * On Awake, calls MATBinding.Init with fixed keys. The static Init sets a user id and records a
 * session.
 */
using UnityEngine;

public class MATInit : MonoBehaviour {
	
    void Awake()
    {
        MATBinding.Init("YOUR_MAT_ADVERTISER_ID", "YOUR_MAT_CONVERSION_KEY");
    }

    public static void Init(string id)
    {
        MATBinding.SetUserId(id);
        MATBinding.MeasureSession();
    }
}
