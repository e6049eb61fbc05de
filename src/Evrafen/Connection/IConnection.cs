using System;

namespace Evrafen.Connection
{
	// IConnection - Represents a device connection
	public interface IConnection
	{
		//	Open a connection to a device of a particular number
		bool Open( uint devnum );
		//	Close the connection
		void Close();
		//	Data processing
		int Read( ref byte[] buffer , uint maxlen );
		/// <summary>
		/// Unlike Read, which takes its buffer by ref and so may hand back a different array, Write
		/// takes it by value and cannot replace the caller's array.
		/// </summary>
		int Write( byte[] buffer , uint length );
	};


	

	// IParser - Represents a control protocol parser
	//	This interface will typically be implemented as a state 
	//	machine responsible for recognizing the format of a 
	//	control protocol and interpreting that protocol into 
	//	records. Since an IParser will be dealing with a stream 
	//	of data, it needs to output information about what kind 
	//	of record it has recognized so that a higher level entity 
	//	can act on the record.
	public interface IParser
	{
		//	Reset
		//	Description: Resets the parser.
		void Reset();
		//	Process stream data
		//	Description: Performs parsing based on an incoming byte.
		//	Return Value: Determines whether the parse is complete 
		//	and takes on one of three values: -1 indicates incomplete, 
		//	0 indicates an error, and 1 indicates a valid record.
		int Process( byte data );
		//	Determine if the parse is complete
		//	Description: A record complete indicates that a record has been parsed.
		bool RecordComplete();
		//	Format the output (for control protocols that require it)
		//	Description: Takes a parsed record and outputs a control 
		//	data sequence in the format dictated by the device.
		//	This method is only applicable for control protocols that 
		//	require additional formatting before the result can be 
		//	transmitted to the control peripheral.
		void Format( byte[] inrec , uint inlen );

		//	Record Identifier Property
		//	Description: Used to store the type of the record.
		byte RecordID
		{
			// Every record property has a setter in the contract, so code holding an IParser can
			// overwrite parsed results, not only the parser itself.
			get;
			set;
		}
		//	Record Length Property
		//	Description: Used to store the length of a parsed record.
		uint RecordLength
		{
			get;
			set;
		}
		//	Record Buffer Property
		//	Description: The data associated with the record in the
		//	original format it was parsed in.
		byte[] RecordData
		{
			get;
			set;
		}
		//	Output buffer for formatted records
		byte[] RecordOut
		{
			get;
			set;
		}
		//	Output length for formatted records
		uint RecordOutLength
		{
			// Paired with RecordOut as RecordLength is with RecordData; lengths are uint, like the
			// inlen that Format accepts.
			get;
			set;
		}
	};

}
