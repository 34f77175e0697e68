/*
 * Enumerates four directions plus Stop, which, being first, is the zero default.
 */
using Microsoft.Xna.Framework;
namespace TalreLor
{
	public enum KDirection
	{
		Stop,
		Up,
		Down,
		Left,
		Right
	}
}
