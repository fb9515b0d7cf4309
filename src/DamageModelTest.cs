using System.Collections.Generic;
using UnityEngine;

public class DamageModelTest : MonoBehaviour
{
    public List<GameObject> meshObjects = new List<GameObject>();
}
