/*
 * Two enumerations: easing curves in quadratic, cubic, sine, exponential and circular families,
 * each in in, out and in-out forms, plus LINEAR; and game element kinds, where NONE is -1 and NUM
 * equals 12.
 */
using UnityEngine;


public enum EasingType
{
	IN_QUADRATIC = 0,
	OUT_QUADRATIC,
	IN_OUT_QUADRATIC,

    IN_CUBIC,
    OUT_CUBIC,
    IN_OUT_CUBIC,
	
   	IN_SINE,
	OUT_SINE,
	IN_OUT_SINE,

	IN_EXPONENTIAL,
	OUT_EXPONENTIAL,
	IN_OUT_EXPONENTIAL,

	IN_CIRCULAR,
	OUT_CIRCULAR,
	IN_OUT_CIRCULAR,

	LINEAR,
}

public enum GameElementType
{
	NONE = -1,
	LIGHT_BULB = 0,
	HEAVY_LIGHT_BULB,
	BROKEN_LIGHT_BULB,
	CONDUCTOR,
	HEAVY_CONDUCTOR,
	LIGHT_DETECTOR,
	LIGHTNING_ROD,
	TRANSMITTER,
	CAPACITOR,
	FOCUS_BEAM,
	ROTATABLE_FOCUS_BEAM,
	RAIL,
	NUM
}
