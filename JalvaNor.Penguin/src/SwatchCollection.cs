using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Both Unity callbacks are empty, so this component has no behaviour.
/// </summary>
public class SwatchCollection : MonoBehaviour
{
	// Use this for initialization
    private void Start ()
	{

    }

    // Update is called once per frame
    private void Update ()
    {
    }
}
