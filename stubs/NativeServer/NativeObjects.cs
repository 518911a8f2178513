// Stand-in for the native Reflector server library: the SQ object model (reference-counted strings,
// arrays, dictionaries and pixel buffers), native memory and the helpers the wrapper's C++/CLI code
// called (StringFromSQString / CStringFromString / SQStringFromString). Strings handed to a native are copied; arrays retain what is added.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// Base of every reference-counted SQ object.
/// </summary>
internal abstract class SQObject
{
    internal int RefCount = 1;

    internal unsafe void* Native;

    internal abstract _SQObjectType Type { get; }

    internal virtual void Dispose()
    {
    }
}

internal sealed unsafe class SQStringObject : SQObject
{
    internal string Value;

    internal byte* CString;

    internal ulong Length;

    internal override _SQObjectType Type => _SQObjectType.OT_STRING;

    internal override void Dispose()
    {
        NativeMethods.free(this.CString);
        this.CString = null;
    }
}

internal sealed class SQArrayObject : SQObject
{
    internal readonly List<SQObject> Items = new List<SQObject>();

    internal override _SQObjectType Type => _SQObjectType.OT_ARRAY;

    internal override void Dispose()
    {
        foreach (SQObject item in this.Items)
        {
            NativeMethods.SQObjectRelease(item);
        }

        this.Items.Clear();
    }
}

internal sealed class SQDictionaryObject : SQObject
{
    internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

    internal override _SQObjectType Type => _SQObjectType.OT_DICTIONARY;
}

/// <summary>
/// A decoded frame: BGRA pixels in plane 0, as the receiver hands them to the renderer.
/// </summary>
internal sealed unsafe class SQPixelBufferObject : SQObject
{
    internal SQPixelBufferType PixelType = SQPixelBufferType.kSQPixelBufferType_32BGRA;

    internal uint Width;

    internal uint Height;

    internal uint NumberOfPlanes = 1;

    internal bool PreservePlanes;

    internal readonly void*[] Planes = new void*[4];

    internal override _SQObjectType Type => _SQObjectType.OT_PIXELBUFFER;

    /// <summary>
    /// Copy of the BGRA pixels of plane 0 (4 bytes a pixel, rows without padding).
    /// </summary>
    internal byte[] GetPixels()
    {
        byte[] pixels = new byte[this.Width * this.Height * 4];
        if (this.Planes[0] != null)
        {
            Marshal.Copy((IntPtr)this.Planes[0], pixels, 0, pixels.Length);
        }

        return pixels;
    }

    internal override void Dispose()
    {
        if (this.PreservePlanes)
        {
            return;
        }

        for (int i = 0; i < this.Planes.Length; i++)
        {
            NativeMethods.free(this.Planes[i]);
            this.Planes[i] = null;
        }
    }
}

internal unsafe partial class NativeMethods
{
    #region Native objects

    /// <summary>
    /// Gives a managed object a native pointer (a NativeObjectHeader holding a GCHandle to it).
    /// </summary>
    internal static void* NativeCreate(object target)
    {
        NativeObjectHeader* header = (NativeObjectHeader*)malloc((uint)sizeof(NativeObjectHeader));
        header->first = null;
        header->handle = GCHandle.ToIntPtr(GCHandle.Alloc(target));
        return header;
    }

    /// <summary>
    /// The managed object behind a native pointer, or null for a null pointer.
    /// </summary>
    internal static T NativeTarget<T>(void* native) where T : class
    {
        if (native == null)
        {
            return null;
        }

        return GCHandle.FromIntPtr(((NativeObjectHeader*)native)->handle).Target as T;
    }

    /// <summary>
    /// Frees a native pointer made by NativeCreate.
    /// </summary>
    internal static void NativeDestroy(void* native)
    {
        if (native == null)
        {
            return;
        }

        GCHandle.FromIntPtr(((NativeObjectHeader*)native)->handle).Free();
        free(native);
    }

    #endregion Native objects

    #region Memory

    /// <summary>
    /// Unlike C malloc, which returns null when memory runs out, this stub throws the
    /// OutOfMemoryException that AllocHGlobal raises, and it raises a size of zero to one byte so
    /// that a real pointer comes back.
    /// </summary>
    internal static void* malloc(uint size)
    {
        return (void*)Marshal.AllocHGlobal((int)Math.Max(size, 1u));
    }

    internal static void free(void* ptr)
    {
        if (ptr != null)
        {
            Marshal.FreeHGlobal((IntPtr)ptr);
        }
    }

    /// <summary>
    /// Unlike C++ operator new, which takes a size_t and signals failure with std::bad_alloc, this
    /// stub narrows the size to 32 bits and fails with OutOfMemoryException.
    /// </summary>
    internal static void* @new(ulong size)
    {
        return malloc((uint)size);
    }

    internal static void delete(void* ptr)
    {
        free(ptr);
    }

    internal static void* GdipAlloc(ulong size)
    {
        return malloc((uint)size);
    }

    internal static void GdipFree(void* ptr)
    {
        free(ptr);
    }

    /// <summary>
    /// The GDI+ GdipDeleteGraphics releases a Graphics object and returns a status code, but this
    /// stub returns nothing and only frees the value as a memory block, so the value must be a
    /// block from this stub's malloc.
    /// </summary>
    internal static void GdipDeleteGraphics(long graphics)
    {
        free((void*)graphics);
    }

    internal static float logf(float value)
    {
        return (float)Math.Log(value);
    }

    internal static int IsEqualGUID(_GUID* guidOne, _GUID* guidOther)
    {
        byte* one = (byte*)guidOne;
        byte* other = (byte*)guidOther;
        for (int i = 0; i < 16; i++)
        {
            if (one[i] != other[i])
            {
                return 0;
            }
        }

        return 1;
    }

    #endregion Memory

    #region SQ objects

    internal static T Retain<T>(T obj) where T : SQObject
    {
        if (obj != null)
        {
            obj.RefCount++;
        }

        return obj;
    }

    internal static void* NativeOf(SQObject obj)
    {
        if (obj == null)
        {
            return null;
        }

        if (obj.Native == null)
        {
            obj.Native = NativeCreate(obj);
        }

        return obj.Native;
    }

    internal static void SQObjectRelease(SQObject obj)
    {
        if (obj == null || --obj.RefCount > 0)
        {
            return;
        }

        obj.Dispose();
        NativeDestroy(obj.Native);
        obj.Native = null;
    }

    internal static void SQObjectRelease(void* ptr)
    {
        SQObjectRelease(NativeTarget<SQObject>(ptr));
    }

    internal static _SQObjectType SQObjectGetType(void* ptr)
    {
        SQObject obj = NativeTarget<SQObject>(ptr);
        return obj == null ? 0 : obj.Type;
    }

    /// <summary>
    /// A new (+1) SQString holding a copy of the value.
    /// </summary>
    internal static SQStringObject SQStringCreate(string value)
    {
        string copy = value ?? "";
        return new SQStringObject { Value = copy, Length = (ulong)Encoding.Default.GetByteCount(copy), CString = (byte*)CStringFromString(copy) };
    }

    internal static string SQStringValue(_SQString* sqString)
    {
        SQStringObject str = NativeTarget<SQObject>(sqString) as SQStringObject;
        return str == null ? null : str.Value;
    }

    internal static _SQString* SQStringWithCString(sbyte* cString, uint length)
    {
        if (cString == null)
        {
            return null;
        }

        if (length == 0)
        {
            while (cString[length] != 0)
            {
                length++;
            }
        }

        return (_SQString*)NativeOf(SQStringCreate(new string(cString, 0, (int)length, Encoding.Default)));
    }

    internal static sbyte* SQStringCString(_SQString* sqString)
    {
        SQStringObject str = NativeTarget<SQObject>(sqString) as SQStringObject;
        return str == null ? null : (sbyte*)str.CString;
    }

    internal static ulong SQStringGetLength(_SQString* sqString)
    {
        SQStringObject str = NativeTarget<SQObject>(sqString) as SQStringObject;
        return str == null ? 0 : str.Length;
    }

    internal static void SQStringToWChar(_SQString* sqString, char* destination, int capacity)
    {
        string value = SQStringValue(sqString) ?? "";
        int count = Math.Min(value.Length, capacity - 1);
        for (int i = 0; i < count; i++)
        {
            destination[i] = value[i];
        }

        destination[Math.Max(count, 0)] = '\0';
    }

    /// <summary>
    /// C string (malloc'd) of a managed string.
    /// </summary>
    internal static sbyte* CStringFromString(string value)
    {
        return (sbyte*)Marshal.StringToHGlobalAnsi(value ?? "");
    }

    /// <summary>
    /// Managed string to a new (+1) SQString; null stays null.
    /// </summary>
    internal static _SQString* SQStringFromString(string value)
    {
        return value == null ? null : (_SQString*)NativeOf(SQStringCreate(value));
    }

    internal static _SQArray* SQArrayWithCapacity(uint capacity)
    {
        SQArrayObject array = new SQArrayObject();
        array.Items.Capacity = (int)capacity;
        return (_SQArray*)NativeOf(array);
    }

    internal static void SQArrayAddObject(_SQArray* array, void* obj)
    {
        SQArrayObject target = NativeTarget<SQObject>(array) as SQArrayObject;
        SQObject item = NativeTarget<SQObject>(obj);
        if (target != null && item != null)
        {
            target.Items.Add(Retain(item));
        }
    }

    internal static bool SQDictionaryHasKey(_SQDictionary* dictionary, string key)
    {
        SQDictionaryObject target = NativeTarget<SQObject>(dictionary) as SQDictionaryObject;
        return target != null && target.Values.ContainsKey(key);
    }

    internal static string SQDictionaryGetString(_SQDictionary* dictionary, string key)
    {
        SQDictionaryObject target = NativeTarget<SQObject>(dictionary) as SQDictionaryObject;
        object value = null;
        return target != null && target.Values.TryGetValue(key, out value) && value != null ? value.ToString() : null;
    }

    internal static byte[] SQDictionaryGetData(_SQDictionary* dictionary, string key)
    {
        SQDictionaryObject target = NativeTarget<SQObject>(dictionary) as SQDictionaryObject;
        object value = null;
        return target != null && target.Values.TryGetValue(key, out value) ? value as byte[] : null;
    }

    #endregion SQ objects

    #region Pixel buffers

    /// <summary>
    /// A new (+1) BGRA pixel buffer holding a copy of the pixels.
    /// </summary>
    internal static SQPixelBufferObject SQPixelBufferCreateBGRA(byte[] pixels, int width, int height)
    {
        SQPixelBufferObject buffer = new SQPixelBufferObject { Width = (uint)width, Height = (uint)height };
        buffer.Planes[0] = malloc((uint)(width * height * 4));
        Marshal.Copy(pixels, 0, (IntPtr)buffer.Planes[0], Math.Min(pixels.Length, width * height * 4));
        return buffer;
    }

    internal static uint SQPixelBufferGetWidth(_SQPixelBuffer* pixelBuffer)
    {
        return NativeTarget<SQPixelBufferObject>(pixelBuffer).Width;
    }

    internal static uint SQPixelBufferGetHeight(_SQPixelBuffer* pixelBuffer)
    {
        return NativeTarget<SQPixelBufferObject>(pixelBuffer).Height;
    }

    internal static ulong SQPixelBufferGetNumberOfPlanes(_SQPixelBuffer* pixelBuffer)
    {
        return NativeTarget<SQPixelBufferObject>(pixelBuffer).NumberOfPlanes;
    }

    internal static SQPixelBufferType SQPixelBufferGetType(_SQPixelBuffer* pixelBuffer)
    {
        return NativeTarget<SQPixelBufferObject>(pixelBuffer).PixelType;
    }

    internal static void* SQPixelBufferGetPlane(_SQPixelBuffer* pixelBuffer, uint planeIndex)
    {
        return NativeTarget<SQPixelBufferObject>(pixelBuffer).Planes[planeIndex];
    }

    internal static void SQPixelBufferSetPlane(_SQPixelBuffer* pixelBuffer, void* plane, uint planeIndex)
    {
        NativeTarget<SQPixelBufferObject>(pixelBuffer).Planes[planeIndex] = plane;
    }

    internal static void SQPixelBufferSetType(_SQPixelBuffer* pixelBuffer, SQPixelBufferType type)
    {
        NativeTarget<SQPixelBufferObject>(pixelBuffer).PixelType = type;
    }

    internal static void SQPixelBufferSetPreservePlanes(_SQPixelBuffer* pixelBuffer, bool preservePlanes)
    {
        NativeTarget<SQPixelBufferObject>(pixelBuffer).PreservePlanes = preservePlanes;
    }

    internal static void SQPixelBufferSetNumberOfPlanes(_SQPixelBuffer* pixelBuffer, uint numberOfPlanes)
    {
        NativeTarget<SQPixelBufferObject>(pixelBuffer).NumberOfPlanes = numberOfPlanes;
    }

    internal static void SQPixelBufferSetWidth(_SQPixelBuffer* pixelBuffer, uint width)
    {
        NativeTarget<SQPixelBufferObject>(pixelBuffer).Width = width;
    }

    internal static void SQPixelBufferSetHeight(_SQPixelBuffer* pixelBuffer, uint height)
    {
        NativeTarget<SQPixelBufferObject>(pixelBuffer).Height = height;
    }

    /// <summary>
    /// A transform of a pixel buffer to another size and offset; the stand-in keeps BGRA only.
    /// </summary>
    internal static _SQPixelBufferTransform* SQPixelBufferPixelTransformCreateExPool(_SQPixelBuffer* inputBuffer, SQPixelBufferType outputType, int width, int height, int outXOffset, int outYOffset, int pool)
    {
        SQPixelBufferObject input = NativeTarget<SQPixelBufferObject>(inputBuffer);
        byte[] source = input.GetPixels();
        byte[] pixels = new byte[width * height * 4];
        for (int y = 0; y < height - outYOffset; y++)
        {
            for (int x = 0; x < width - outXOffset; x++)
            {
                int sx = (int)((long)x * input.Width / Math.Max(width - outXOffset, 1));
                int sy = (int)((long)y * input.Height / Math.Max(height - outYOffset, 1));
                Buffer.BlockCopy(source, (int)((sy * input.Width + sx) * 4), pixels, ((y + outYOffset) * width + x + outXOffset) * 4, 4);
            }
        }

        SQPixelBufferObject output = SQPixelBufferCreateBGRA(pixels, width, height);
        output.PixelType = outputType;
        return (_SQPixelBufferTransform*)NativeOf(output);
    }

    #endregion Pixel buffers

    #region Native code of helpers nothing calls

    // Protobuf arena and DirectX renderer-wrapper primitives behind helpers in NativeMethods.cs that no code
    // calls; they allocate, construct and free plain memory.
    internal static void* ArenaAllocate(google.protobuf.Arena* arena, bool skipExplicitOwnership)
    {
        return @new(8);
    }

    internal static std.dx* ArenaConstructItem(std.dx* item)
    {
        return item;
    }

    internal static void DeleteUnknownFieldSetContents(google.protobuf.UnknownFieldSet* fieldSet)
    {
        free(*(void**)fieldSet);
        *(void**)fieldSet = null;
    }

    internal static DirectX11RendererWrapper* DirectX11RendererWrapperConstruct(DirectX11RendererWrapper* wrapper)
    {
        return wrapper;
    }

    internal static void DirectX11RendererWrapperDelete(DirectX11RendererWrapper* wrapper)
    {
        delete(wrapper);
    }

    internal static void DirectX11RendererWrapperReinit(DirectX11RendererWrapper* wrapper, uint width, uint height, uint xInset, uint yInset, uint rotation, bool rebuild)
    {
        uint* fields = (uint*)wrapper;
        fields[0] = width;
        fields[1] = height;
        fields[2] = xInset;
        fields[3] = yInset;
        fields[4] = rotation;
    }

    internal static _SQHTTPRequestManager* SQHTTPRequestManagerCreate()
    {
        return (_SQHTTPRequestManager*)NativeCreate(new object());
    }

    internal static _SQHTTPRequestManager* _requestManager;

    internal static bool _useQAEndpoints;

    #endregion Native code of helpers nothing calls
}
