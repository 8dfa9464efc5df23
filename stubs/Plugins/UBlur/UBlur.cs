// Stand-in for the UBlur image effect (namespace X.UBlur): keeps whether the blur is on and its strength;
// it renders nothing.
using UnityEngine;

namespace X.UBlur
{
	public class UBlur : MonoBehaviour
	{
		public float blurIterations = 0.01f;
		public bool blurEnabled;

		public void EnableBlur(bool enable)
		{
			blurEnabled = enable;
		}
	}
}
