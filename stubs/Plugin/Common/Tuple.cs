// Stand-in for the game plugin's Tuple: a pair that survives JSON.
namespace RentaBex.Common.Plugin.Utils
{
    /// <summary>A pair of values.</summary>
    public class Tuple<T1, T2>
    {
        /// <summary>Makes the pair.</summary>
        public Tuple(T1 item1, T2 item2)
        {
            this.Item1 = item1;
            this.Item2 = item2;
        }

        /// <summary>The first value.</summary>
        public T1 Item1 { get; }

        /// <summary>The second value.</summary>
        public T2 Item2 { get; }
    }
}
