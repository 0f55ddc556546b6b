/*
 * When initialize runs, copies this component's collision, constant-Z, shadow, single and mirror
 * flags onto a PresenterSymbol_Geometry on the same GameObject, if there is one.
 */
using UnityEngine;

public class SymbolGeometrieProperties : APresenterSymbolScript {
	public bool hasCollision=false;
	public bool hasConstZ = false;
	public bool isShadow = false;
	public bool isSingle = false;
	public bool forceMirror = false;
	public bool test = false;

	public override void initialize() {
		PresenterSymbol_Geometry psg;
		psg = this.gameObject.GetComponent<PresenterSymbol_Geometry>();
		if (psg != null) {
			psg.isSingle = isSingle;
			psg.hasConstZ = hasConstZ;
			psg.hasCollision = hasCollision;
			psg.isShadow = isShadow;
			psg.forceMirror = forceMirror;
		}
	}
}
