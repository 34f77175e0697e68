// A stand-in for the Xbox 360 pad, which no machine here has. It is not the game's code: it
// attaches SDL's virtual game controller in the game's own process, where MonoGame's GamePad
// reads it as the pad, and sets its buttons, sticks and triggers. The pad test compiles it.
using System;
using System.Runtime.InteropServices;

namespace Hypno_Dortatec_Test_01.Stubs
{
    /// <summary>
    /// Buttons and axes take SDL's numbering. Stick values run from -1 to 1 with Y pointing down,
    /// as SDL has it; trigger values from 0 to 1.
    /// </summary>
    public class VirtualXBox360Pad
    {
        public const int ButtonA = 0, ButtonY = 3, ButtonBack = 4;
        public const int AxisLeftX = 0, AxisLeftY = 1, AxisRightX = 2, AxisRightY = 3, AxisLeftTrigger = 4, AxisRightTrigger = 5;

        private const string SdlLibrary = "libSDL2-2.0.so.0";
        private const int GameControllerType = 1;

        [DllImport(SdlLibrary)]
        private static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport(SdlLibrary)]
        private static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(SdlLibrary)]
        private static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(SdlLibrary)]
        private static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
        [DllImport(SdlLibrary)]
        private static extern void SDL_JoystickClose(IntPtr joystick);
        [DllImport(SdlLibrary)]
        private static extern int SDL_JoystickDetachVirtual(int deviceIndex);

        private int deviceIndex;
        private IntPtr joystick;

        /// <summary>
        /// Plugs the pad in: 6 axes, 15 buttons, no hats. SDL must already be started, as a
        /// constructed Game has it.
        /// </summary>
        public VirtualXBox360Pad()
        {
            deviceIndex = SDL_JoystickAttachVirtual(GameControllerType, 6, 15, 0);
            joystick = SDL_JoystickOpen(deviceIndex);
        }

        public void SetButton(int button, bool pressed)
        {
            SDL_JoystickSetVirtualButton(joystick, button, (byte)(pressed ? 1 : 0));
        }

        public void SetAxis(int axis, float value)
        {
            // SDL spreads a trigger's 0 to 1 over the whole axis.
            if (axis >= AxisLeftTrigger)
                value = value * 2 - 1;
            SDL_JoystickSetVirtualAxis(joystick, axis, (short)(value * short.MaxValue));
        }

        /// <summary>
        /// Unplugs the pad, so that the keyboard and mouse take over again.
        /// </summary>
        public void Detach()
        {
            SDL_JoystickClose(joystick);
            SDL_JoystickDetachVirtual(deviceIndex);
        }
    }
}
