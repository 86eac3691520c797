// Stand-in for PlayMaker's PlayMakerGUI component, which draws the FSMs' GUI actions; here it draws nothing.
using UnityEngine;

public class PlayMakerGUI : MonoBehaviour
{
}
