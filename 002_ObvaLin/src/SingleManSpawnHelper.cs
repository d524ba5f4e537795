/*
 * Spawns a man with no ManInfo from the ManLWF prototype, captured when the helper is constructed.
 * If the result is a ManLWF, Create sets its lwfName to the stored name.
 */
using ObvaLin.Core;
using UnityEngine;

namespace ObvaLin
{
	public class SingleManSpawnHelper
	{
		private GameObject _prototype;
		private string _name;

		public SingleManSpawnHelper( string name )
		{
			_name = name;
			_prototype = ManLWF.prototype;
		}

		public ManBase Create( ManIslandBase island, PPOpacityController opacityController, LotUI lotUi )
		{
			ManBase man = ManBase.Create( _prototype, island, opacityController, null );
			ManLWF lwfMan = man as ManLWF;
			if ( lwfMan ) {
				lwfMan.lwfName = _name;
			}
			return man;
		}
	}
}
