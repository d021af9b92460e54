using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;


/// <summary>The ArrayR class is an easy to use, low garbage, pseudo dynamic list (can also be used as stack or ring buffer).</summary>
/// <remarks>Data can be changed between two buffers efficiently.
/// <para>Low garbage on Add and Remove.</para></remarks>
/// <typeparam name="T">ArrayR generic type.</typeparam>
[Serializable]
public sealed class ArrayR<T> : IEnumerable<T> {
	public const int DefaultIncrement = 2;
	T[] data;
	int count;

	int increment;
	int decrement;
	IEnumerator IEnumerable.GetEnumerator () => GetEnumerator ();


	#region Constructors

	/// <summary>Initializes a new instance of the ArrayR class.</summary>
	/// <param name="initialCount">Initial count.</param>
	public ArrayR (int initialCount) : this (initialCount, DefaultIncrement) {}


	/// <summary>Initializes a new instance of the ArrayR class.</summary>
	/// <param name="initialCount">Initial count of list.</param>
	/// <param name="increment">Resize factor.</param>
	public ArrayR (int initialCount, int increment) {
		this.count = initialCount;
		this.Increment = increment;
		data = new T[this.count];
	}


	/// <summary>Initializes a new instance of the ArrayR class by copying src.</summary>
	/// <param name="src">Source object to copy.</param>
	public ArrayR (ArrayR<T> src)
	{
		SetData (src.data, true);
		count = src.Count;
		increment = src.increment;
		decrement = src.decrement;
	}


	/// <summary>Initializes a new instance of the ArrayR class with a given array as data (see SetData).</summary>
	/// <param name="src">Source buffer.</param>
	/// <param name="increment">Resize factor.</param>
	public ArrayR (T[] src, int increment)
	{
		SetData (src, true);
		this.Increment = increment;
	}
	#endregion


	#region Properties

	/// <summary>Gets the size of the list.</summary>
	public int Count => count;


	/// <summary>Gets or sets the increment, which sets decrement at 3/2 increment.</summary>
	public int Increment {
		get => increment;
		set {
			increment = value;
			decrement = increment * 3 / 2;
		}
	}


	/// <summary>Gets the size of the internal buffer.</summary>
	public int Capacity => data.Length;


	/// <summary>Gets or sets the last element of the list.</summary>
	public T LastElement {
		get { 
			if (count > 0) {
				return data[count - 1]; }
			else return default;
		}
		set { 
			if (count > 0) {
				data[count - 1] = value; } }
	}


	/// <summary>Gets or sets the element at index i.</summary>
	/// <param name="i">Index.</param>
	public T this[int i] {
		get { return data[i]; }
		set { data[i] = value; }
	}
	#endregion


	#region Adding

	/// <summary>Adds the specified element to the list (last element set before Count).</summary>
	/// <param name="newElement">New element.</param>
	/// <example> var rngNums = new ArrayR&lt;float&gt; (0);	//Creates an empty list
	/// <para>rngNums.Add (Random.value);		//Adds one random number between 0 and 1</para>
	/// <para>rngNums.Add (Random.value);		//Adds another element between 0 and 1 so that rngNums contains two element</para></example>
	public void Add (T newElement)
	{
		IncreaseCapacity ();
		data[count++] = newElement;
	}


	/// <summary>Inserts the specified element at a given index and shifts all elements above index down by one.</summary>
	/// <param name="newElement">New element.</param>
	/// <param name="index">Index to insert.</param>
	public void Insert (T newElement, int index)
	{
		if (index >= count) {
			Add (newElement);
			return;
		}
		IncreaseCapacity ();
		Array.Copy (data, index, data, index+1, count-index);
		data[index] = newElement;
		count++;
	}
	#endregion


	#region Removing
	//Removal can be index based or value based.
	public enum Occurence { All, FirstOnly, LastOnly }	//Used in RemByValue


	/// <summary>Removes the element at a given index and if elements are behind the removed one, shifts them up by one.</summary>
	/// <param name="index">Index.</param>
	public void RemAt (int index)
	{
		int numMoved = count - (index + 1);
		if (numMoved > 0)
			Array.Copy (data, index+1, data, index, numMoved);
		--count;
		Array.Clear (data, count, 1);
		DecreaseCapacity ();
	}


	/// <summary>Remove all elements going forward until index (not removed).</summary>
	/// <param name="index">Index.</param>
	/// <remarks>- data is invalid</remarks>
	public void RemUntil (int index)
	{
		int numMoved = count - (index + 1);
		Array.Copy (data, index + 1, data, 0, numMoved);
		Array.Clear (data, numMoved, index + 1);
		count = numMoved;
		DecreaseCapacity ();
	}


	/// <summary>Remove the last numElements and decreases count (if it can go below count, count is reset).</summary>
	/// <param name="numElements">Amount of elements to remove.</param>
	/// <remarks>- data is intact (valid elements)</remarks>
	public void RemLast (int numElements)
	{
		if (numElements > count) {
			numElements = count; }
		count -= numElements;
		Array.Clear (data, count, numElements);
		DecreaseCapacity ();
	}


	/// <summary>Replace the element at index with last element and remove last. (Element order is not kept)</summary>
	/// <param name="index">Index.</param>
	/// <remarks>- data is intact (valid elements)</remarks>
	public void ReplaceWithLast (int index)
	{
		data[index] = data[count-1];
		--count;
		Array.Clear (data, count, 1);
		DecreaseCapacity ();
	}


	/// <summary>Removes the element occurences by value (if duplicates exist, in which order the are removed can specified by occ).</summary>
	/// <param name="element">Value of element to remove.</param>
	/// <param name="occ">All, FirstOnly, LastOnly.</param>
	/// <remarks>- data is invalid
	/// <para>! data is intact (valid elements)</para></remarks>
	public int RemByValue (T element, Occurence occ)
	{
		int removed = 0;
		if (occ == Occurence.FirstOnly) {
			for (int i=0; i<count; i++) { //loop instead of reverse for on purpose, when not found
				if (data[i] != null && data[i].Equals (element)) {
					RemAt (i);
					++removed;
					break; } }
		} else {
			for (int i=count-1; i>=0; i--) { //loop from end to avoid errors on index shifts
				if (data[i] != null && data[i].Equals (element)) {
					RemAt (i);
					++removed;
					if (occ == Occurence.LastOnly) {
						break; } } }
		}
		return removed;
	}


	public int FindByValue (T element)
	{
		for (int i=0; i<count; i++) {
			if (data[i] != null && data[i].Equals (element)) {
				return i; } }
		return -1;
	}

	public int FindByPredicate (Predicate<T> match)
	{
		for (int i=0; i<count; i++) {
			if (data[i] != null && match(data[i])) {
				return i; } }
		return -1;
	}
	#endregion


	#region Ring Buffer (e.g. change element order)

	public int GetPrevIndex (int index)
	{
		if (index != 0) {
			return index-1; }
		else {
			return Count-1; }
	}


	public int GetNextIndex (int index)
	{
		if (index != Count-1) {
			return index+1; }
		else {
			return 0; }
	}
	#endregion


	#region Changing Size

	/// <summary>Just clears count.</summary>
	/// <remarks>Data is intact but irrelevant</remarks>
	public void ClearCount ()
	{
		count = 0;
	}


	/// <summary>Clears the array. No parameters needed.</summary>
	/// <param name="resize">If set to <c>true</c> resize data buffer to increment.</param>
	/// <param name="zeroAll">If set to <c>true</c> reset data to zero.</param>
	public void Clear (bool resize = true, bool zeroAll = true)
	{
		if (resize) {
			Array.Resize (ref data, increment); }

		if(zeroAll) {
			count = data.Length;
			ZeroAll (); }

		count = 0;
	}


	/// <summary>Zeros all.</summary>
	public void ZeroAll ()
	{
		Array.Clear (data, 0, count);
	}


	/// <summary>Trim the size of the buffer to count.</summary>
	/// <remarks>+ data is valid</remarks>
	public void TrimCapacity ()
	{
		Array.Resize (ref data, count);
	}


	/// <summary>Increases the capacity if newCount does not fit in buffer. Sets count to newCount.</summary>
	/// <param name="newCount">New size of array.</param>
	/// <remarks>! data is intact but irrelevant</remarks>
	public void ResetCount (int newCount)
	{
		if (newCount > count) {
			Array.Resize (ref data, newCount); }
		count = newCount;
	}


	/// <summary>Increases/reduces the capacity to newCount. Sets start of buffer to the new buffer and sets count to size of new buffer.</summary>
	/// <param name="newCount">New size of array.</param>
	/// <remarks>+ data is valid
	/// <para>! if newCount &lt; count, the data is intact but gets cut off at the end</para></remarks>
	public void Resize (int newCount)
	{
		if (newCount < count) {
			Array.Clear (data, newCount, count-newCount); }
		count = newCount;
		Array.Resize (ref data, count);
	}
	#endregion


	#region Changing Buffer

	/// <summary>Makes the array data available.</summary>
	/// <param name="trim">If set to <c>true</c> resize the internal buffer beforehand.</param>
	/// <remarks>- if trim is false, data is intact (but there are elements in the buffer after Count)
	/// <para>+ if trim is true, data is valid</para></remarks>
	public T[] GetData (bool trim)
	{
		if (trim) {
			TrimCapacity (); }
		return data;
	}


	/// <summary>Copies the data from the internal buffer to the return array.</summary>
	/// <returns>New array with the number of used elements.</returns>
	public T[] GetDataCopy ()
	{
		var dCopy = new T[count];
		Array.Copy (data, dCopy, count);
		return dCopy;
	}


	/// <summary>Assigns a given buffer as new array.</summary>
	/// <param name="src">Source buffer.</param>
	/// <param name="asCopy">If set to <c>true</c> copy each element.</param>
	/// <remarks>Be sure to use SetData first and the other functions afterwards. If you need to changes the buffer first, use GetData/Resize.
	/// <para>A copy does not use more space if src is already the final buffer.</para>
	/// <para>+ data is valida</para></remarks>
	public void SetData (T[] src, bool asCopy = true)
	{
		var newCount = src.Length;
		if (asCopy == true) {
			data = new T[newCount];
			Array.Copy (src, data, newCount); }
		else {
			data = src; }
		count = newCount;
	}

	#endregion


	#region Moving Chunk

	/// <summary>Moves the chunk of size to the beginning (overwrites existing elements)</summary>
	/// <param name="size">Size of the chunk.</param>
	public void MoveChunkToBegining (int size)
	{
		Array.Resize (ref data, count + size);
		Array.Copy (data, 0, data, size, count);
		for (int i = 0; i < size; ++i) {
			data[i] = data[count+i]; }
		Array.Clear (data, count, size);
		DecreaseCapacity ();
	}
		

	/// <summary>Moves the chunk of size to the end (overwrites existing elements)</summary>
	/// <param name="size">Size of the chunk.</param>
	public void MoveChunkToEnd (int size)
	{
		var newCount = count + size;
		Array.Resize (ref data, newCount);
		for (int i = 0; i < size; ++i) {
			data[count+i] = data[i]; }
		Array.Copy (data, size, data, 0, count);
		Array.Clear (data, count, size);
		DecreaseCapacity ();
	}
	#endregion


	#region Private Functions

	void IncreaseCapacity ()
	{
		if (count == data.Length) {
			Array.Resize (ref data, count+increment); }
	}


	void DecreaseCapacity ()
	{
		if (data.Length - count > decrement) {
			Array.Resize (ref data, data.Length-increment); }
	}
	#endregion


	#region Enumerator (e.g. foreach)

	public IEnumerator<T> GetEnumerator ()
	{
		for (int i=0; i<count; i++) {
			yield return data[i];
		}
	}
	#endregion
}
