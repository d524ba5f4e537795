using UnityEngine;

namespace ObvaLin
{
	/// <summary>
	/// Level representation for visual effects.
	/// </summary>
	public class LotUILevel : MonoBehaviour
	{
        /// <summary>
        /// Sizes of blinds / Level visibility.
        /// </summary>
		public int levelRequired;


        /// <summary>
        /// Fades this level's visuals in or out.
        /// </summary>
        public PPOpacityController opacityController;
	    
	}
}
