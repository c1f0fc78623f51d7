/*
 * Base selector component whose EndAnim does nothing unless overridden.
 */
using UnityEngine;

public class Selector : MonoBehaviour
{
    public Selector(){}

    virtual public void EndAnim()
    {
    }
}
