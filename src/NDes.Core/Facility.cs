namespace NDes.Core
{
    /// <summary>
    /// A named resource of the simulation: it holds a state, one of the simulator's states, and
    /// the data the caller attached to it.
    /// </summary>
    public class Facility<T>
    {
        private string _name;
        private string _state;
        private T _data;

        public Facility(string name, string state, T data)
        {
            _name = name;
            _state = state;
            _data = data;
        }

        public string Name
        {
            get { return _name; }
        }

        public string State
        {
            get { return _state; }
            internal set { _state = value; }
        }

        public T Data
        {
            get { return _data; }
        }
    }
}
