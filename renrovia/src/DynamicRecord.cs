/*
 * A mutable record for one dynamic entry, holding its id, time, text, sender mobile, related feed
 * id, a type code and a read flag. The properties pass values straight to private fields with no
 * checks. The ints and the long start at 0, and the Strings start as null.
 */
using System;

namespace renrovia
{
    public class DynamicRecord
    {
         private String id ;
        private long createTime ;
        private String content ;
        private String mobile ;
        private String feedId ;
        private int type ;
        private int hasRead ;


        public String Id
        {
            get
            {
                return id;
            }

            set
            {
                id = value;
            }
        }

        public long CreateTime
        {
            get
            {
                return createTime;
            }

            set
            {
                createTime = value;
            }
        }

        public String Content
        {
            get
            {
                return content;
            }

            set
            {
                content = value;
            }
        }

        public String Mobile
        {
            get
            {
                return mobile;
            }

            set
            {
                mobile = value;
            }
        }

        public String FeedId
        {
            get
            {
                return feedId;
            }

            set
            {
                feedId = value;
            }
        }

        public int Type
        {
            get
            {
                return type;
            }

            set
            {
                type = value;
            }
        }

        /// <summary>
        /// An int, not a bool, so any int is accepted. The meaning of each value is not fixed here.
        /// </summary>
        public int HasRead
        {
            get
            {
                return hasRead;
            }

            set
            {
                hasRead = value;
            }
        }


        /// <summary>
        /// Returns this same instance, so writes through it change this record.
        /// </summary>
        public DynamicRecord DynamicRecords
        {
            get
            {
                return this;
            }
        }
    }
}
