/*
 * Declares an empty popup type with only what BasicUI provides.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using Newtonsoft.Json;
using HotKey;

public class DebugFrame : BasicUI
{

}
