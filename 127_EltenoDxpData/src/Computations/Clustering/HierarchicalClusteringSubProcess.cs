/*
 * Runs one clustering job from command-line arguments. Two of the arguments are anonymous pipe
 * handles: the input pipe feeds HierarchicalClustering.Compute, and the results go back on the
 * output pipe. After Compute returns, a BinaryFormatter writes the status and then up to two sets
 * of four lists to the output pipe, in a fixed order that the reading side must follow.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO.Pipes;
using System.Runtime.Serialization.Formatters.Binary;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Clustering;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.Clustering {
    internal class HierarchicalClusteringSubProcess {
        /// <summary>
        /// The constructor starts the whole clustering run at once and blocks until it is finished.
        /// </summary>
        public HierarchicalClusteringSubProcess(string[] args) {
            RunClustering(args);
        }

        /// <summary>
        /// Expects at least six arguments: input pipe handle, output pipe handle, column count,
        /// thread count, memory limit hint in megabytes, and settings flag. Any extra arguments are
        /// ignored.
        /// </summary>
        public static void RunClustering(string[] args) {
            if (args.Length < 6) {
                throw new ArgumentException("Too few arguments.");
            }
            string inputId = args[0];

            string outputId = args[1];

            int columnCount;
            int threadCount;
            int physicalMemoryLimitHintMegabytes;
            int settingsFlag;

            if (!int.TryParse(args[2], out columnCount) || columnCount < 1) {
                throw ExceptionHelper.Argument("Column count must be a positive integer.");
            }

            if (!int.TryParse(args[3], out threadCount) || threadCount < 1) {
                throw ExceptionHelper.Argument("Thread count must a positive integer.");
            }

            if (!int.TryParse(args[4], out physicalMemoryLimitHintMegabytes) ||
                physicalMemoryLimitHintMegabytes < 1) {
                throw ExceptionHelper.Argument("Memory limit hint must a positive integer.");
            }

            // Only the two lowest bits are checked, and at least one of them must be set. For
            // example, 4 is rejected, while 5 is accepted because 5 & 3 is 1.
            if (!int.TryParse(args[5], out settingsFlag) || (settingsFlag & 3) == 0) {
                throw ExceptionHelper.Argument("SettingsFlag must have interger value 1,2, or 3.");
            }

            RunClustering(inputId, outputId, columnCount, threadCount, physicalMemoryLimitHintMegabytes, settingsFlag);
        }

        private static void RunClustering(string inputId, string outputId, int columnCount, int threadCount,
            int physicalMemoryLimitHintMegabytes, int settingsFlag) {
            using (AnonymousPipeClientStream inputStream = new AnonymousPipeClientStream(PipeDirection.In, inputId))
            using (AnonymousPipeClientStream outputStream = new AnonymousPipeClientStream(PipeDirection.Out, outputId)) {
                try {
                    // Compute reads its input from inputStream and is also given outputStream.
                    HierarchicalClusteringOutput2 output = HierarchicalClustering.Compute(inputStream, outputStream,
                        columnCount, threadCount, physicalMemoryLimitHintMegabytes, settingsFlag);

                    BinaryFormatter formatter = new BinaryFormatter();

                    // The status is written first, so the reader can check it before reading any
                    // lists.
                    formatter.Serialize(outputStream, output.Status);
                    // A missing row result or column result writes nothing, so the reader cannot
                    // learn from the stream alone which of the two sets follows.
                    if (output.RowResult != null) {
                        formatter.Serialize(outputStream, output.RowResult.Merge1);
                        formatter.Serialize(outputStream, output.RowResult.Merge2);
                        formatter.Serialize(outputStream, output.RowResult.Height);
                        formatter.Serialize(outputStream, output.RowResult.Order);
                    }
                    // The column lists follow the row lists in the same order: Merge1, Merge2,
                    // Height, Order.
                    if (output.ColumnResult != null) {
                        formatter.Serialize(outputStream, output.ColumnResult.Merge1);
                        formatter.Serialize(outputStream, output.ColumnResult.Merge2);
                        formatter.Serialize(outputStream, output.ColumnResult.Height);
                        formatter.Serialize(outputStream, output.ColumnResult.Order);
                    }
                } catch (TimeoutException) {
                    // Client program is probably dead because server pipes were closed
                    return;
                }

            }
        }
    }
}
