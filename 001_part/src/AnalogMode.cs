/*
 * Serializable enum of eight modes, numbered implicitly from zero in declaration order.
 */
using System;

[Serializable]public enum AnalogMode
{
	Smoothen,
	Linear,
	PingPong,
	PingPongLinear,
	OneLinear,
	ZeroLinear,
	None,
	Circular
};
