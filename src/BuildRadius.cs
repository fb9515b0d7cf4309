using UnityEngine;

public class BuildRadius : MonoBehaviour
{
    public bool displayCircle;

    [Header("References")]
    [SerializeField] private GameObject circle;

    private void Update()
    {
        circle.SetActive(displayCircle);
    }
}
