#region Using Statements
#endregion

namespace Hypno_Dortatec_Test_01
{
    /// <summary>
    /// The main class.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // Run blocks until the game exits. The using block then disposes the game.
            using (Game1 game = new Game1())
            {
                game.Run();
            }
        }
    }
}
