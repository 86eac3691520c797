/*
 * Exposes one static, parameterless orientation check whose body is empty.
 */
using UnityEngine;

public class MobileDeviceUtil{

	public static void CheckOrientation(){
	}
}
