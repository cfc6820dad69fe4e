/*
 * Declares shared delegate signatures for callbacks taking nothing, one primitive or string, icon
 * identifiers, or a loaded AssetBundle; CallbackRet overloads pass up to four ref arguments so the
 * callee can write values back.
 */
using UnityEngine;

public delegate void CallFuncVoid();
public delegate void CallFuncInt(int val);
public delegate void CallFuncUint(uint val);
public delegate void CallFuncBool(bool val);
public delegate void CallFuncFloat(float f);
public delegate void CallFuncString(string str);
public delegate void CallFuncIcon(GameObject go, uint objectId, uint itemId, uint idx);
public delegate void CallFuncLoadAssetBundle(string name, AssetBundle bundle);
/// <summary>
/// Receives a name and a callback of the bundle-loaded shape, chaining the two signatures.
/// </summary>
public delegate void CallFuncLoadResource(string str, CallFuncLoadAssetBundle callback);
public delegate bool CallFuncVoidRetBool();


public delegate void CallbackRet<T>(ref T arg1);
public delegate void CallbackRet<T, U>(ref T arg1, ref U arg2);
public delegate void CallbackRet<T, U, V>(ref T arg1, ref U arg2, ref V arg3);
public delegate void CallbackRet<T, U, V, W>(ref T arg1, ref U arg2, ref V arg3, ref W arg4);
