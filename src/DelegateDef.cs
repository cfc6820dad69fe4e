/*
 * Declares delegate signatures for async zlib helper completion, reachability changes passing
 * previous then current state, and scheduler callbacks taking a float.
 */
using UnityEngine;
using System.Collections.Generic;

public delegate void OnSharedZlibHelperAsyncFinish(SharedZlibHelper helper, List<string> results, List<int> tags);
public delegate void OnNetStateChange(NetworkReachability pre, NetworkReachability curr);
public delegate void SchedulerFun(float t);
