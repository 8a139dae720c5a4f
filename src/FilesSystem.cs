namespace RalroZo.FilesNet
{
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    /// Encapsulates a couple of operations for the Files.Net system.
    /// </summary>
    public class FilesSystem
    {
        private static FixedExceptionCache systemExceptions;

        static FilesSystem()
        {
            // Keeps only the 40 most recent exceptions; once full, each new one pushes out the
            // oldest.
            systemExceptions = new FixedExceptionCache(40);
        }

        public static FixedExceptionCache SystemExceptions
        {
            get
            {
                return systemExceptions;
            }
        }

        /// <summary>
        /// 保存发生的错误.
        /// </summary>
        /// <param name="e">发生的错误.</param>
        /// <param name="pageUrl">引发错误的页地址.</param>
        /// <param name="httpMethod">Http的请求方法 (GET、POST等).</param>
        public static void StoreException(Exception e, String pageUrl, String httpMethod)
        {
            // The timestamp is taken as DateTime.Now at the moment of storing.
            systemExceptions.Push(e, pageUrl, httpMethod);
        }
    }
}
