using UnityEngine;

/// <summary>
/// A placeholder circle behind the tail (empty1, empty2).
/// </summary>
public class FractionSPRCtrl : MonoBehaviour
{
    public void Move(int x, int y) {
        transform.position = new Vector3(x, y, 0);
    }
}
