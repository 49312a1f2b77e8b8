/*
 * A mutable record for one comment. It stores the comment's ids, author and target details, text
 * and time in private fields, and exposes each field through a property with no logic of its own.
 * The class does no checking, formatting or linking. Ids that point at other records, such as
 * TopicId, ParentId, FeedId and ResId, are plain values, and any lookup of them happens elsewhere.
 * Numeric fields start at 0 and String fields start as null, because the class declares no
 * constructor or initializers.
 */
using System;

namespace renrovia
{
    public class CommentEntity
    {
        /// <summary>
        /// String is the System.String type, the same type as the string keyword. The using System
        /// directive above is what lets the bare name String resolve.
        /// </summary>
        private String id;
        private int type;
        private String content;
        private String source;
        /// <summary>
        /// UserId, ResId, ResUserId, ToUserId and BelongId are longs that start at 0, so an unset
        /// id cannot be told apart from a real id of 0.
        /// </summary>
        private long userId;
        private String mobile;
        /// <summary>
        /// Held as a String and not as an object, so no structure is parsed or checked here.
        /// </summary>
        private String commentTopicEntity;
        /// <summary>
        /// A raw long with no unit enforced. This class performs no conversion to or from a date.
        /// </summary>
        private long createTime;
        private long resId;
        private long resUserId;
        private String topicId;
        private long toUserId;
        private String resType;
        private String parentId;
        private String dynamicType;
        private String feedId;
        private String toMobile;
        private String module;
        private long belongId;
        private String belongTitle;
        private String nickName;
        private String commentAvatar;
        private String toNickName;

        /// <summary>
        /// Like every property below, it reads and writes its backing field with no check or
        /// conversion, so null, empty or duplicate values pass through unchanged.
        /// </summary>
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

        public String Source
        {
            get
            {
                return source;
            }

            set
            {
                source = value;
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

        public String CommentTopicEntity
        {
            get
            {
                return commentTopicEntity;
            }

            set
            {
                commentTopicEntity = value;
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

        public long ResId
        {
            get
            {
                return resId;
            }

            set
            {
                resId = value;
            }
        }

        public long ResUserId
        {
            get
            {
                return resUserId;
            }

            set
            {
                resUserId = value;
            }
        }

        public String TopicId
        {
            get
            {
                return topicId;
            }

            set
            {
                topicId = value;
            }
        }

        public long ToUserId
        {
            get
            {
                return toUserId;
            }

            set
            {
                toUserId = value;
            }
        }

        public String ResType
        {
            get
            {
                return resType;
            }

            set
            {
                resType = value;
            }
        }

        /// <summary>
        /// A String, while ResId and BelongId are longs, so comparing ParentId with a numeric id
        /// needs a conversion.
        /// </summary>
        public String ParentId
        {
            get
            {
                return parentId;
            }

            set
            {
                parentId = value;
            }
        }

        public String DynamicType
        {
            get
            {
                return dynamicType;
            }

            set
            {
                dynamicType = value;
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

        public String ToMobile
        {
            get
            {
                return toMobile;
            }

            set
            {
                toMobile = value;
            }
        }

        public String Module
        {
            get
            {
                return module;
            }

            set
            {
                module = value;
            }
        }

        public long BelongId
        {
            get
            {
                return belongId;
            }

            set
            {
                belongId = value;
            }
        }

        public String BelongTitle
        {
            get
            {
                return belongTitle;
            }

            set
            {
                belongTitle = value;
            }
        }

        public String NickName
        {
            get
            {
                return nickName;
            }

            set
            {
                nickName = value;
            }
        }

        public String CommentAvatar
        {
            get
            {
                return commentAvatar;
            }

            set
            {
                commentAvatar = value;
            }
        }

        public String ToNickName
        {
            get
            {
                return toNickName;
            }

            set
            {
                toNickName = value;
            }
        }

        /// <summary>
        /// Returns this same instance, not a copy, so edits through it change this comment.
        /// </summary>
        public CommentEntity CommentEntitys
        {
            get
            {
                return this;
            }
        }

    }

}
