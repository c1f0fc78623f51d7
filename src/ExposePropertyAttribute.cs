/*
 * Marker attribute, usable only on properties, carrying no data.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Property)]
public class ExposePropertyAttribute : Attribute {

}
