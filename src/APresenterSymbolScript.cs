/*
 * Base for symbol scripts: subclasses implement initialize, and getTypeName returns the runtime
 * type's full name.
 */
using UnityEngine;

public abstract class APresenterSymbolScript : MonoBehaviour
{
    public abstract void initialize();

    public string getTypeName()
    {
        return GetType().ToString();
    }
}
