/*
 * Global singleton component with no members of its own.
 */
using UnityEngine;

namespace RalteNex.StoreKit {
	public class StoreKitManager : GlobalSingletonBehaviour<StoreKitManager> {

	}
}
