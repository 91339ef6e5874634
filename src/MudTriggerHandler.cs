using UnityEngine;

/// <summary>
/// Declares no fields or methods; it can only serve as a component type.
/// </summary>
public class MudTriggerHandler : MonoBehaviour {
	
}
