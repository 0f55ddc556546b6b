/*
 * Contract for items laid out in a row: name, description, horizontal size and position,
 * visibility, content, a used flag and destruction.
 */
using UnityEngine;

public interface IPresRowable
{
	Transform getTransform();
	string getName();
	string getDesciption();
	float XSize { get; }
	float XPosition { get; set; }
	object getContent();
	bool visible { get; set; }
	bool getUsed();
	void destroy();
}
