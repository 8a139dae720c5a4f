/*
 * Adds two directory operations through the Win32 CreateDirectory call: creating a directory with
 * an exception on failure, and recursively copying a tree while counting the files copied. Copy
 * only fills directories it has just created.
 */
namespace RalroZo.FilesNet
{
    #region Using Directives

    using System;
    using System.Runtime.InteropServices;
    using System.IO;

    #endregion

    /// <summary>
    /// 对.NET Framework所提供的Directory类一些补充.
    /// </summary>
    /// <exclude />
    public class DirectoryEx
    {
        // 在确认指定目录不存在而且创建成功之后返回一个非0值，否则返回０表示失败!
        [DllImport("kernel32.dll", CharSet=CharSet.Auto, SetLastError=true)]
        internal static extern bool CreateDirectory(String path, int lpSecurityAttributes);

        //创建目标目录
        internal static bool TryCreateDirectory(String strTargetPath)
        {
            // A zero security-attributes pointer gives default security. The call returns false if
            // the path already exists or cannot be created.
            return CreateDirectory(strTargetPath, 0);
        }

        //创建目录，失败时抛出异常
        internal static void Mkdir(String strPath)
        {
            // The Win32 error code reports why creation failed, for example an existing directory.
            if (!TryCreateDirectory(strPath))
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
        }

        //复制目录，返回复制的文件数
        internal static long Copy(String strSourcePath, String strTargetPath)
        {
            return Copy(strSourcePath, strTargetPath, 0L);
        }

        //复制目录
        private static long Copy(String strSourcePath, String strTargetPath, long countBefore)
        {
            // If the target already exists or cannot be created, nothing beneath it is copied and
            // the running count comes back unchanged.
            if (TryCreateDirectory(strTargetPath))
            {
                // copy all dir and sub dir to another path 
                String [] files;
                int i;

                files = Directory.GetFiles(strSourcePath);
                for (i=0; i<=files.GetUpperBound(0); i++)
                    File.Copy(files[i], strTargetPath + Path.DirectorySeparatorChar.ToString() + Path.GetFileName(files[i]));

                // After the loop i equals the file count, since the loop ends one past the upper
                // bound. Three files leave i at 3; an empty folder has upper bound -1, which
                // leaves i at 0.
                countBefore = countBefore + i;
                files = Directory.GetDirectories(strSourcePath);
                for (i=0; i<=files.GetUpperBound(0); i++)
                    countBefore = Copy(files[i], strTargetPath + Path.DirectorySeparatorChar.ToString() + Path.GetFileName(files[i]), countBefore);
            }

            return countBefore;
        }
    }
}
