using UnityEngine;
using UnityEngine.Serialization;

#pragma warning disable 0618

namespace DigitalRuby.ThunderAndLightning
{
    /// <summary>
    /// Values are implicit from 0, so Auto is the default, and inserting a member renumbers the
    /// ones after it.
    /// </summary>
    public enum CameraMode
    {
        Auto,
		Perspective,

		/// <summary>
		/// Orthographic and billboarded towards Z axis (i.e. XY plane)
		/// </summary>
		OrthographicXY,

		/// <summary>
		/// Orthographic and billboarded towards Y axis (i.e. XZ plane)
		/// </summary>
		OrthographicXZ,

		Unknown
	}

    public enum LightningBoltQualitySetting
    {
        UseScript,
        LimitToQualitySetting
    }
}
