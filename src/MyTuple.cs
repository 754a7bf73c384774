/*
 * Mutable generic containers for two or three values. Each item lives in a private field behind a
 * read/write property, and the constructors assign through those properties, so unlike
 * System.Tuple the items can be replaced after construction.
 */
namespace Agilent.SS.Framework
{
    /// <summary>
    /// Pair form: Item1 and Item2 keep what the constructor received until they are reassigned.
    /// </summary>
    public class MyTuple<T1, T2>
    {
        private T1 arg1;
        private T2 arg2;

        public T1 Item1
        {
            get
            {
                return this.arg1;
            }
            set
            {
                this.arg1 = value;
            }
        }

        public T2 Item2
        {
            get
            {
                return this.arg2;
            }
            set
            {
                this.arg2 = value;
            }
        }

        public MyTuple(T1 arg1, T2 arg2)
        {
            this.Item1 = arg1;
            this.Item2 = arg2;
        }
    }

    /// <summary>
    /// Triple form, following the same pattern with a third item.
    /// </summary>
    public class MyTuple<T1, T2, T3>
    {
        private T1 arg1;
        private T2 arg2;
        private T3 arg3;

        public MyTuple(T1 arg1, T2 arg2, T3 arg3)
        {
            this.Item1 = arg1;
            this.Item2 = arg2;
            this.Item3 = arg3;
        }

        public T1 Item1
        {
            get
            {
                return this.arg1;
            }
            set
            {
                this.arg1 = value;
            }
        }

        public T2 Item2
        {
            get
            {
                return this.arg2;
            }
            set
            {
                this.arg2 = value;
            }
        }

        public T3 Item3
        {
            get
            {
                return this.arg3;
            }
            set
            {
                this.arg3 = value;
            }
        }
    }
}
