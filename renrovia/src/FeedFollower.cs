/*
 * A mutable record for one feed post. It holds ids, cover and link strings, counters, an
 * extra-parameter dictionary, and collections of Photo, CommentEntity and FeedLikeUser objects.
 * Every property reads or writes its private field directly. The class keeps no link between its
 * counters and its collections, and it raises no change events of its own. No field has an
 * initializer, so the three collections and the dictionary are null until a caller assigns them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace renrovia
{
    public class FeedFollower
    {
         private String id;
        private String path;
        private long resId;
        private String resType;
        private String title;
        private String largeCover;
        private String smallCover;
        private long userId;
        private String nickName;
        private String source;
        private String mobile;
        private long createTime;
        /// <summary>
        /// PhotoList, CommentList, FeedLikeUserList and ExtendPara are all null on a new object.
        /// Code that enumerates them or adds to them must first check for null or assign an
        /// instance.
        /// </summary>
        private List<Photo> photoList;
        /// <summary>
        /// An ObservableCollection raises CollectionChanged when items are added or removed.
        /// Replacing the whole collection through the CommentList setter raises nothing, because
        /// this class does not implement INotifyPropertyChanged.
        /// </summary>
        private ObservableCollection<CommentEntity> commentList;
        private List<FeedLikeUser> feedLikeUserList;
        private String detail;
        /// <summary>
        /// LikeNum and CommentNum are separate from FeedLikeUserList and CommentList. Adding one
        /// FeedLikeUser to the list leaves LikeNum unchanged, so each count must be updated
        /// separately from its list.
        /// </summary>
        private long likeNum;
        private String singer;
        private long commentNum;
        private String location;
        private String link;
        private String icon;
        private String shareContent;
        private String shareType;
        private String postType;
        private String type;
        /// <summary>
        /// A Dictionary created with the default comparer matches string keys by ordinal
        /// comparison, so keys that differ only in case are stored as separate entries.
        /// </summary>
        private Dictionary<String, String> extendPara;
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

        public String Path
        {
            get
            {
                return path;
            }

            set
            {
                path = value;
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

        public String Title
        {
            get
            {
                return title;
            }

            set
            {
                title = value;
            }
        }

 

        public String LargeCover
        {
            get
            {
                return largeCover;
            }

            set
            {
                largeCover = value;
            }
        }

        public String SmallCover
        {
            get
            {
                return smallCover;
            }

            set
            {
                smallCover = value;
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

        /// <summary>
        /// Returns the stored list itself, not a copy, so changes made to the returned list show up
        /// in this object.
        /// </summary>
        public List<Photo> PhotoList
        {
            get
            {
                return photoList;
            }

            set
            {
                photoList = value;
            }
        }

        public ObservableCollection<CommentEntity> CommentList
        {
            get
            {
                return commentList;
            }

            set
            {
                commentList = value;
            }
        }

        public List<FeedLikeUser> FeedLikeUserList
        {
            get
            {
                return feedLikeUserList;
            }

            set
            {
                feedLikeUserList = value;
            }
        }

        public String Detail
        {
            get
            {
                return detail;
            }

            set
            {
                detail = value;
            }
        }

        public long LikeNum
        {
            get
            {
                return likeNum;
            }

            set
            {
                likeNum = value;
            }
        }

   

        public String Singer
        {
            get
            {
                return singer;
            }

            set
            {
                singer = value;
            }
        }

        public long CommentNum
        {
            get
            {
                return commentNum;
            }

            set
            {
                commentNum = value;
            }
        }

  

        public String Location
        {
            get
            {
                return location;
            }

            set
            {
                location = value;
            }
        }

        public String Link
        {
            get
            {
                return link;
            }

            set
            {
                link = value;
            }
        }

        public String Icon
        {
            get
            {
                return icon;
            }

            set
            {
                icon = value;
            }
        }

        public String ShareContent
        {
            get
            {
                return shareContent;
            }

            set
            {
                shareContent = value;
            }
        }

        public String ShareType
        {
            get
            {
                return shareType;
            }

            set
            {
                shareType = value;
            }
        }

        public String PostType
        {
            get
            {
                return postType;
            }

            set
            {
                postType = value;
            }
        }

        /// <summary>
        /// Unlike CommentEntity.Type, which is an int, this type is a String.
        /// </summary>
        public String Type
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

        public Dictionary<String, String> ExtendPara
        {
            get
            {
                return extendPara;
            }

            set
            {
                extendPara = value;
            }
        }


        /// <summary>
        /// Returns this same instance, so edits through it change this feed.
        /// </summary>
        public FeedFollower FeedFollowers
        {
            get
            {
                return this;
            }
        }

    }
}
