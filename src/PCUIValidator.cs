/*
 * Component without fields or logic; its only member is an empty public constructor.
 */
using System;
using PC;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using VM;
using Object = UnityEngine.Object;

public class PCUIValidator : MonoBehaviour
{
    public PCUIValidator()
    {
    }
}
