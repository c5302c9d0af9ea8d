using UnityEngine;

public class HelpshiftResponder : MonoBehaviour
{
}
