/*
 * Describes one TCP endpoint to check, given by name, IP string and port string, together with the
 * result of its last check: state, an extra message and response time in milliseconds. NetTest
 * writes State, AddInfo and ResponseTime, and StateString, StateSymbol and ToString turn them into
 * text.
 */
namespace netcheckui
{
    public class ConnectionEntry
    {
        /// <summary>
        /// NOT_RUN is 0, so a default enum value reads as not run.
        /// </summary>
        public enum ConnectionState
        {
            OK_RUN = 1,
            FAIL_RUN = 2,
            NOT_RUN = 0
        };

        public ConnectionEntry.ConnectionState State;
        public string Name;
        public string IP;
        public string Port;
        public string AddInfo;
        public int ResponseTime;
        
        public ConnectionEntry()
        {
            State = ConnectionEntry.ConnectionState.NOT_RUN;
            Name = IP = Port = AddInfo = "";
            ResponseTime = 0;
        }

        public ConnectionEntry(string n, string ip, string port)
        {
            State = ConnectionEntry.ConnectionState.NOT_RUN;
            Name = n;
            IP = ip;
            Port = port;
            AddInfo = "";
            ResponseTime = 0;
        }

        /// <summary>
        /// Clears the result before a rerun, but ResponseTime keeps its last value until a
        /// successful check overwrites it.
        /// </summary>
        public void ResetState()
        {
            AddInfo = "";
            State = ConnectionEntry.ConnectionState.NOT_RUN;
        }

        public string StateString()
        {
            switch (State)
            {
                case ConnectionEntry.ConnectionState.NOT_RUN:
                    return "Not run";
                case ConnectionEntry.ConnectionState.OK_RUN:
                    return "Success";
                // Every value other than NOT_RUN and OK_RUN, including FAIL_RUN, reads as failure.
                default:
                    return "Failure";
            }
        }

        public string StateSymbol()
        {
            switch (State)
            {
                case ConnectionEntry.ConnectionState.NOT_RUN:
                    return "?";
                case ConnectionEntry.ConnectionState.OK_RUN:
                    return "+";
                default:
                    return "!";
            }
        }


        /// <summary>
        /// AddInfo itself is never printed.
        /// </summary>
        public override string ToString()
        {
            // The output puts the symbol first, then the name, IP, port, state text and
            // milliseconds, for example "? name IP: x Port: 80 => Not run. 0 ms."
            if (AddInfo.Length > 0)
                return string.Format("{4} {0} IP: {1} Port: {2} => {3}. {5} ms.", Name, IP, Port, StateString(), StateSymbol(), ResponseTime);
            else
                return string.Format("{4} {0} IP: {1} Port: {2} => {3}. {5} ms.", Name, IP, Port, StateString(), StateSymbol(), ResponseTime);
        }
    }
}
