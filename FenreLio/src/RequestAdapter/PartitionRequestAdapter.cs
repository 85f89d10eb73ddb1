/*
 * Adds paging to a session request: a page size, Take, and a page number, TakeNumber, produce the
 * take and skip query parameters. Changing either one recomputes Skip, and Reset returns to page
 * zero with the default size.
 */
using System.Linq;
using System.Text;

namespace FenreLio.RequestAdapter
{
    abstract class PartitionRequestAdapter : SessionRequestAdapter
    {
        public PartitionRequestAdapter(Account accaunt, int defaultTake = 30, ERequestType type = ERequestType.get)
            : base(accaunt, type)
        {
            DefaultTake = defaultTake;
            // Init needs DefaultTake to be set already, because it copies that value into Take.
            Init();
        }

        void Init()
        {
            _TakeNumber = 0;
            Take = DefaultTake;
            UpdateSkip();
        }

        public int DefaultTake { get; private set; }

        private int _TakeNumber;
        public int TakeNumber { get { return _TakeNumber; } set { _TakeNumber = value; UpdateSkip(); } }

        void UpdateSkip()
        {
            // Skip is the page number times the page size, so TakeNumber 2 with Take 30 gives 60.
            Skip = _TakeNumber * Take;
        }

        
        private int _Take;
        public int Take
        {
            get { return _Take; }
            protected set
            {
                _Take = value;
            UpdateSkip();

            }
        }

        public int? Skip { get; private set; }

        public override void Reset()
        {
            base.Reset();
            Init();
        }

        public bool DisablePartition { get; protected set; }

        protected override string GetRequestParams()
        {
            // Returning null makes the session base add no paging parameters at all.
            if (DisablePartition)
            {
                return null;
            }
            
            var builder = new StringBuilder();
            builder.Append("take=");
            builder.Append(Take.ToString());
            if (Skip != null)
            {
                builder.Append("&");
                builder.Append("skip=");
                builder.Append(Skip.ToString());  
            }
            // Produces text such as take=30&skip=60, which the base appends after the session id
            // and the request id.
            return builder.ToString();
        }
    }
}
