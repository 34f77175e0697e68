/*
 * Lists movement states; OnGround comes first, so it is the zero default.
 */
using Microsoft.Xna.Framework;
namespace TalreLor
{
	public enum KMode
	{
		OnGround,
		Flying,
		Falling,
		Jumping
	}
}
