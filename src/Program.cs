/*
 * Hands the command-line arguments to a new TallaTo, whose constructor does the work.
 */
namespace tallato
{
    class Program
    {
        static void Main(string[] args)
        {
            new TallaTo(args);
        }
    }
}
