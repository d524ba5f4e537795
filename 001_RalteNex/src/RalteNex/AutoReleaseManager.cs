/*
 * Collects ref-counted objects during a frame and, on the component's next Update, releases each
 * of them once and empties the list.
 */
using System.Collections.Generic;
using RalteNex;
using UnityEngine;

namespace RalteNex {
	public class AutoReleaseManager : AutoSingletonBehaviour<AutoReleaseManager> {
		List<IRefCountObject> _list;

		protected override void DoAwake() {
			base.DoAwake();
		}

		public void Register(IRefCountObject obj) {
			if (obj == null)
				return;

			if (_list == null)
				_list = new List<IRefCountObject>(20);
			
			// No duplicate check is made, so an object registered twice is released twice.
			_list.Add(obj);
		}

		void Update() {
			if (_list == null)
				return;
			for (int i = 0; i < _list.Count; i++)
				_list[i].Release();
			_list.Clear();
		}
	}

}
