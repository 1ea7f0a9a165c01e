/*
 * Queues pairs of a target folder and a zip stream and extracts them in order on one background
 * thread. AddToQueue wakes the worker, which takes one item at a time, extracts it outside the
 * lock and then increments SceneLoading.finishUnCompressCount, whether it succeeded or failed.
 * zipQueue is the lock for both the queue and the thread field. StopUnCompressThread clears the
 * thread field, and the worker returns the next time it checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;

namespace loader
{
    /// <summary>
    /// 解压队列：后台线程按顺序把每个压缩包解压到它的目录
    /// </summary>
    public class MyZipUtil
    {
        private Queue<KeyValuePair<string, Stream>> zipQueue = new Queue<KeyValuePair<string, Stream>>();
        /// <summary>
        /// The worker keeps running only while this field still holds its own thread.
        /// </summary>
        private Thread unCompressThread;

        public void ClearQueue()
        {
            lock (zipQueue)
            {
                zipQueue.Clear();
            }
        }

        public void AddToQueue(string folder, Stream zipStream)
        {
            lock (zipQueue)
            {
                zipQueue.Enqueue(new KeyValuePair<string, Stream>(folder, zipStream));
                Monitor.PulseAll(zipQueue);
            }
        }

        public void StartUnCompressThread()
        {
            lock (zipQueue)
            {
                // A second start is ignored while a worker is registered.
                if (unCompressThread != null)
                {
                    return;
                }
                unCompressThread = new Thread(UnCompressLoop);
                // As a background thread it does not keep the process alive on exit.
                unCompressThread.IsBackground = true;
                unCompressThread.Start();
            }
        }

        public void StopUnCompressThread()
        {
            lock (zipQueue)
            {
                // A worker busy extracting finishes its current item first; items still in the
                // queue stay there. A later start may create a new worker while the old one is
                // finishing, and the old one then sees it is no longer current and returns.
                unCompressThread = null;
                Monitor.PulseAll(zipQueue);
            }
        }

        private void UnCompressLoop()
        {
            while (true)
            {
                KeyValuePair<string, Stream> item;
                lock (zipQueue)
                {
                    // The loop rechecks after each wake, because PulseAll also wakes the worker
                    // for a stop while the queue is empty.
                    while (unCompressThread == Thread.CurrentThread && zipQueue.Count == 0)
                    {
                        Monitor.Wait(zipQueue);
                    }
                    // After a stop the worker returns even if items are still queued.
                    if (unCompressThread != Thread.CurrentThread)
                    {
                        return;
                    }
                    item = zipQueue.Dequeue();
                }
                try
                {
                    UnCompress(item.Key, item.Value);
                }
                catch (Exception e)
                {
                    Debug.LogError("解压失败:" + item.Key + " e:" + e);
                }
                // Interlocked, because this counter is written on the worker and read on the main
                // thread.
                Interlocked.Increment(ref SceneLoading.finishUnCompressCount);
            }
        }

        private static void UnCompress(string folder, Stream zipStream)
        {
            using (ZipInputStream zip = new ZipInputStream(zipStream))
            {
                ZipEntry entry;
                while ((entry = zip.GetNextEntry()) != null)
                {
                    // Entry names are relative paths combined under the target folder.
                    string path = Path.Combine(folder, entry.Name);
                    if (entry.IsDirectory)
                    {
                        Directory.CreateDirectory(path);
                        continue;
                    }
                    // Parent folders are created for each file, since an archive need not list its
                    // folders as entries; File.Create overwrites an existing file.
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (FileStream fs = File.Create(path))
                    {
                        zip.CopyTo(fs);
                    }
                }
            }
        }
    }
}
