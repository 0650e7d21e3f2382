using EM2D;
using UnityEngine;

public class AddPlatband : MonoBehaviour
{
}
