    /// <summary>
    /// Auth request that also carries a data string beside the uid and method.
    /// </summary>
    class FbAuthRequest : AuthRequest
    {
        public string data;

        public FbAuthRequest(string anUid, string authMethod, string data) : base(anUid, authMethod)
        {
            this.data = data;
        }
    }
