/*
 * A mutable record for one like on a feed, holding the like id, the user's numeric id, the feed
 * id, a nickname, a time and a phone string. The properties pass values straight to private fields
 * with no checks.
 */
using System;

namespace renrovia
{
    public class FeedLikeUser
    {
         private String id ;
        private long userId;
        /// <summary>
        /// A String, the same type as FeedFollower.Id, so the two can be compared directly with no
        /// conversion.
        /// </summary>
        private String feedId ;
        private String nickname ;
        /// <summary>
        /// A raw long that starts at 0. This class does no date conversion.
        /// </summary>
        private long createTime;
        private String phone ;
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

        public long UserId
        {
            get
            {
                return userId;
            }

            set
            {
                userId = value;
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

        public String Nickname
        {
            get
            {
                return nickname;
            }

            set
            {
                nickname = value;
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

        public String Phone
        {
            get
            {
                return phone;
            }

            set
            {
                phone = value;
            }
        }
    }
}
