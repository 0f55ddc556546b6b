/*
 * Contract for navigation controllers that can be disabled, expose their camera and state data,
 * and fit the camera to a symbol.
 */
using UnityEngine;

public interface INavigation {
	void disable(bool b);
	Camera getCamera();
	void setData(object[] o);
	object[] getData();
	void setCameraFitToPreview(PresenterSymbol symbol);
}
