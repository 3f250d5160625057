using System;
using System.Windows.Controls;
using System.Windows;
using System.Runtime.InteropServices;

namespace KnowSEnsor.Sensors
{
    public delegate void SensorDataDelegate(Object sender, Object data);

    #region Sensor.cs
    /// <summary>
    /// IsRunning and IsStopable are bound to the sensor list checkbox in MainWindow.
    /// </summary>
    public interface ISensor
    {
        String SensorName { get;}
        Boolean IsActive { get; set;}
        Boolean IsRunning { get; set;}
        Boolean IsStopable { get; set;}

        void StartSensor();
        void StopSensor();
        UserControl GetDetailControl();
    }
    #endregion

    #region SensorController.cs
    /// <summary>
    /// Sequential layout matches the native LASTINPUTINFO. cbSize must be set to the struct size (8
    /// bytes) before it is passed to GetLastInputInfo.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct LASTINPUTINFO
    {
        public uint cbSize;
        public uint dwTime;
    }
    #endregion

    /// <summary>
    /// Field order matches the native RECT layout; the coordinates are in pixels.
    /// </summary>
    public struct RECT
    {
        public int Left;        // x position of upper-left corner
        public int Top;         // y position of upper-left corner
        public int Right;       // x position of lower-right corner
        public int Bottom;      // y position of lower-right corner
    }
}
