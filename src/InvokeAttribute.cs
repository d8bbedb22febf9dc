/*
 * Declares a marker attribute with no data that can be applied only to methods.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Method)]
public class InvokeAttribute : Attribute
{

}
