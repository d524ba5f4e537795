using UnityEngine;

namespace ObvaLin
{
    /// <summary>
    ///     Base My game general game lot UI container used as container by various UI elements.
    /// </summary>
    public abstract class LotUIControlBase : MonoBehaviour
    {

        /// <summary>
        /// t is the normalized slide amount used to shift the panels sideways.
        /// </summary>
        public abstract void Position(float t);

    }
    /// <summary>
    ///     Base game lot UI container used as container by various UI elements.
    /// </summary>
    public abstract class GameLotUIControl : LotUIControlBase
    {

        /// <summary>
        ///     Initializes control instance with Lot reference.
        /// </summary>
        public abstract void Configure(ObvaLin.Core.Lot lot, LotAreaUI area);

    }

}
