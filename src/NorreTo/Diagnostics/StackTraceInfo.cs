using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace NorreTo.Diagnostics
{
    /// <summary>
    /// Turns an exception or stack trace into a flat list of frames with readable method names, so
    /// crash reports look the same across runtimes.
    /// </summary>
    internal sealed class StackTraceInfo
    {
        /// <summary>
        /// Returned for null input, so callers never receive a null and can always read FrameInfos.
        /// </summary>
        static readonly StackTraceInfo Empty = new StackTraceInfo(new StackFrameInfo[0]);

        private StackTraceInfo(StackFrameInfo[] stackFrameInfos)
        {
            if (stackFrameInfos == null)
                throw new ArgumentNullException("stackFrameInfos");

            this.FrameInfos = stackFrameInfos;
        }

        public StackFrameInfo[] FrameInfos { get; }

        public static StackTraceInfo Create(Exception e)
        {
            if (e == null)
                return Empty;

            // Passing true asks for file names and line numbers where debug symbols allow it.
            return Create(new StackTrace(e, fNeedFileInfo: true));
        }

        public static StackTraceInfo Create(StackTrace stackTrace)
        {
            if (stackTrace == null)
                return Empty;

            List<StackFrameInfo> stackFrameInfos = new List<StackFrameInfo>();
            StringBuilder stringBuilder = new StringBuilder();

            // If we are using captured exception stack traces (e.g. Edi their only partially implemented in Mono), then iterate over all the separate stacks.
            FieldInfo capturedTracesField = typeof(StackTrace).GetField("captured_traces", BindingFlags.Instance | BindingFlags.NonPublic);
            // The field is read through reflection; when a runtime lacks it, the lookup yields
            // null and only the main trace is used.
            var capturedTraces = capturedTracesField?.GetValue(stackTrace) as StackTrace[];

            if (capturedTraces != null)
            {
                foreach (var capturedTrace in capturedTraces)
                {
                    stackFrameInfos.AddRange(GetStackFrameInfos(stringBuilder, capturedTrace));
                }
            }

            // Retrieve the frame info for the original stack trace (always)
            stackFrameInfos.AddRange(GetStackFrameInfos(stringBuilder, stackTrace));

            // Captured traces come first and the main trace last, so the frames read from the
            // earliest capture to the final throw.
            return new StackTraceInfo(stackFrameInfos.ToArray());
        }

        /// <summary>
        /// The builder is shared across calls and cleared for each frame, so frames must be drained
        /// one after another, never interleaved.
        /// </summary>
        static IEnumerable<StackFrameInfo> GetStackFrameInfos(StringBuilder stringBuilder, StackTrace stackTrace)
        {
            for (int frameIndex = 0; frameIndex < stackTrace.FrameCount; frameIndex++)
            {
                var stackFrame = stackTrace.GetFrame(frameIndex);
                var methodInfo = stackFrame.GetMethod();

                // (OPTIMIZATION) Ignore the infrastructure frames between the capture point and the application code.
                //     All we actually need is the last (bottom) frame from here down the stack.
                if ((null != methodInfo) && (frameIndex == stackTrace.FrameCount - 1 || ShowInStackTrace(methodInfo)))
                {
                    StackFrameInfo stackFrameInfo = new StackFrameInfo();

                    // Construct the method name.
                    stringBuilder.Clear();
                    Type declaringType = methodInfo.DeclaringType;
                    string methodName = methodInfo.Name;
                    bool methodChanged = false;

                    // Only compiler-generated async or iterator types are resolved back to the
                    // method that wrote them.
                    if (declaringType != null && declaringType.IsDefined(typeof(CompilerGeneratedAttribute), false))
                    {
                        if (typeof(IAsyncStateMachine).IsAssignableFrom(declaringType) || typeof(System.Collections.IEnumerator).IsAssignableFrom(declaringType))
                        {
                            methodChanged = TryResolveStateMachineMethod(ref methodInfo, out declaringType);
                        }
                    }

                    if (null == declaringType)
                    {
                        stackFrameInfo.DeclaringTypeName = "<unknown>";
                        stackFrameInfo.MethodFullName = methodInfo.Name;
                    }
                    else
                    {
                        // Changing nested class '+' nomenclature to more conventional '.' path nomenclature.
                        stackFrameInfo.DeclaringTypeName = declaringType.FullName.Replace('+', '.');
                        stackFrameInfo.MethodFullName = stackFrameInfo.DeclaringTypeName + "." + methodInfo.Name;
                    }

                    stringBuilder.Append(stackFrameInfo.MethodFullName);

                    // Add method generic arguments to method name.
                    if (methodInfo is MethodInfo methodInfoWithGenericArguments && methodInfoWithGenericArguments.IsGenericMethod)
                    {
                        Type[] genericArguments = methodInfoWithGenericArguments.GetGenericArguments();

                        stringBuilder.Append('[');

                        // Add each generic method argument with its class name.
                        for (int index = 0, first = 1; index < genericArguments.Length; index++, first = 0)
                        {
                            if (first == 0)
                            {
                                stringBuilder.Append(", ");
                            }

                            stringBuilder.Append(genericArguments[index].Name);
                        }

                        stringBuilder.Append(']');
                    }

                    // Add method name arguments to method name.
                    stringBuilder.Append('(');

                    ParameterInfo[] parameterInfos = methodInfo.GetParameters();

                    for (int index = 0, first = 1; index < parameterInfos.Length; index++, first = 0)
                    {
                        if (first == 0)
                        {
                            stringBuilder.Append(", ");
                        }

                        string typeName = "<UnknownType>";

                        if (null != parameterInfos[index].ParameterType)
                        {
                            typeName = parameterInfos[index].ParameterType.Name;
                        }

                        stringBuilder.Append(typeName);
                        stringBuilder.Append(' ');
                        stringBuilder.Append(parameterInfos[index].Name);
                    }

                    stringBuilder.Append(')');

                    // For an iterator the result reads like "Type.Method(Int32 count)+MoveNext()",
                    // keeping the resolved method and the frame that actually ran.
                    if (methodChanged)
                    {
                        stringBuilder.Append('+');
                        stringBuilder.Append(methodName);
                        stringBuilder.Append("()");
                    }

                    // Method name should be..
                    // - Name of the type containing the method..
                    // - dot ('.')
                    // - Method name followed by "(arguments)"..
                    // ..the format used with Windows stack traces.
                    stackFrameInfo.MethodName = stringBuilder.ToString();

                    // Offset will be the IL offset or (as a fallback) the native offset.
                    //   Zero is meaningless so we omit the value completely when it is zero.
                    //   If IL code offset is zero, then the native offset is virtually always non-zero.
                    if (stackFrame.GetILOffset() > 0)
                    {
                        stackFrameInfo.Offset = stackFrame.GetILOffset();
                    }
                    else if (stackFrame.GetNativeOffset() > 0)
                    {
                        stackFrameInfo.Offset = stackFrame.GetNativeOffset();
                    }

                    // Include the file name and line number (if present)
                    stackFrameInfo.FileName = stackFrame.GetFileName();
                    int fileLineNumber = stackFrame.GetFileLineNumber();

                    if (fileLineNumber > 0)
                    {
                        stackFrameInfo.LineNumber = fileLineNumber;
                    }

                    yield return stackFrameInfo;
                }
            }
        }

        /// <summary>
        /// Searches the declaring type of the state machine for the method whose
        /// StateMachineAttribute names that type; it returns true only for iterators.
        /// </summary>
        static bool TryResolveStateMachineMethod(ref MethodBase method, out Type declaringType)
        {
            declaringType = method.DeclaringType;

            Type parentType = declaringType.DeclaringType;
            // A state machine that is not nested has no owning method to search, so the frame
            // keeps its own name.
            if (parentType == null)
            {
                return false;
            }

            MethodInfo[] methods = parentType.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (methods == null)
            {
                return false;
            }

            foreach (MethodInfo candidateMethod in methods)
            {
                IEnumerable<StateMachineAttribute> attributes = candidateMethod.GetCustomAttributes<StateMachineAttribute>(false);
                if (attributes == null)
                {
                    continue;
                }

                bool foundAttribute = false, foundIteratorAttribute = false;

                foreach (StateMachineAttribute asma in attributes)
                {
                    if (asma.StateMachineType == declaringType)
                    {
                        foundAttribute = true;
                        foundIteratorAttribute |= asma is IteratorStateMachineAttribute || asma is AsyncIteratorStateMachineAttribute;
                    }
                }

                if (foundAttribute)
                {
                    // If this is an iterator (sync or async), mark the iterator as changed, so it gets the + annotation of the original method
                    // async state machines resolve directly to their builder methods so aren't marked as changed
                    method = candidateMethod;
                    declaringType = candidateMethod.DeclaringType;

                    // Async methods are swapped in but return false, so they get no "+MoveNext()"
                    // suffix.
                    return foundIteratorAttribute;
                }
            }

            return false;
        }

        /// <summary>
        /// Inlined methods and methods or types marked StackTraceHidden are left out as
        /// infrastructure frames.
        /// </summary>
        static bool ShowInStackTrace(MethodBase methodBase)
        {
            bool showInStackTrace = true;

            if (null == methodBase)
            {
                showInStackTrace = false;
            }
            else if ((methodBase.MethodImplementationFlags & MethodImplAttributes.AggressiveInlining) != 0)
            {
                showInStackTrace = false;
            }
            else if (HasStackTraceHiddenAttribute(Attribute.GetCustomAttributes(methodBase)))
            {
                showInStackTrace = false;
            }
            else
            {
                Type declaringType = methodBase.DeclaringType;
                if ((null != declaringType) && HasStackTraceHiddenAttribute(Attribute.GetCustomAttributes(declaringType)))
                {
                    showInStackTrace = false;
                }
            }

            return showInStackTrace;
        }

        static bool HasStackTraceHiddenAttribute(Attribute[] attributes)
        {
            bool hasExclusionAttribute = false;

            // Identify whether this member should be hidden from the stack trace.
            if (attributes != null)
            {
                foreach (Attribute attribute in attributes)
                {
                    // Matching by name rather than by type also catches an attribute of that name
                    // declared in any assembly.
                    if (attribute.GetType().Name == "StackTraceHiddenAttribute")
                    {
                        hasExclusionAttribute = true;
                        break;
                    }
                }
            }

            return hasExclusionAttribute;
        }
    }

    internal sealed class StackFrameInfo
    {
        public string DeclaringTypeName;
        public string MethodName;
        public string MethodFullName;
        public string FileName;
        public int LineNumber;
        public int Offset;
    }
}
