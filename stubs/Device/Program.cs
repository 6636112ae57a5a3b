/*
 * The start of the app on this machine, in Android's place: finds the app's activity marked
 * [Activity(MainLauncher = true)], creates it, calls OnCreate and runs the device stand-in with touch
 * commands from standard input until the input ends.
 */
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Host;

Type launcher = Assembly.Load("ValbeVel.Droid").GetTypes()
    .First(type => type.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
return AndroidDevice.RunConsole(launcher, Console.In, Console.Out);
