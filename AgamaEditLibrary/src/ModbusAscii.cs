namespace NorriZo {
	using System;
	using System.Collections.Generic;
	using System.Threading;

	/// <summary> MODBus master in ASCII mode. </summary>
	public class ModbusAscii {
		#region Constants

		// For implementation-specific rule that coil addresses are 1-indexed and register addresses are 4-indexed.
		private const int _nCoilAddAdj   = -1;
		/// <summary>
		/// Subtracting 40001 maps the first holding register to wire offset 0, so 40001 becomes 0
		/// and 40010 becomes 9.
		/// </summary>
		private const int _nRegAddAdj    = -40001;

		// MODBUS Function Codes
		private const byte _FuncReadCoils     = 1;
		private const byte _FuncReadRegs      = 3;
		private const byte _FuncWriteCoil     = 5;
		private const byte _FuncWriteReg      = 6;
		private const byte _FuncWriteCoils    = 15;
		private const byte _FuncWriteRegs     = 16;
		private const byte _FuncReadGenRef    = 20;
		private const byte _FuncWriteGenRef   = 21;

		// legal addresses
		private const int _nMinAdd    = 0x0000;
		/// <summary>
		/// Every address, after adjustment, must fit in the 16-bit field written by
		/// CvtUInt16ToByte2.
		/// </summary>
		private const int _nMaxAdd    = 0xFFFF;

		// In PLC modbus addresses, a number between 1-9999 refers to a coil (boolean).
		// A number between 40001 and 49999 refers to a holding register (ushort).
		private const int MinCoil = 1;
		private const int MaxCoil = 9999;
		/// <summary>
		/// Addresses outside both ranges are rejected by PartitionMBAddrs, so a batch cannot mix in
		/// other reference kinds.
		/// </summary>
		private const int MinReg  = 40001;
		private const int MaxReg  = 49999;

		#endregion

		// underlying connection (serial port)
		private AgamaSerial SerialConnection = null;

		// in ASCII mode, allows to address one of 247 remote devices on the bus
		private byte deviceAddress = 1;




		/// <summary> Set up the communications media. In this case, we take a serial connection and open its port. </summary>
		public ModbusAscii(AgamaSerial serconn) {
			// The port is opened here, so one instance owns the port from construction until
			// Close.
			this.SerialConnection = serconn;
			SerialConnection.OpenPort();
		}




		/// <summary> Disconnects the underlying communication media (namely, serial port) </summary>
		public void Close() {
			// After Close the connection is null, so any later call on this instance throws a
			// NullReferenceException.
			this.SerialConnection.ClosePort();
			this.SerialConnection = null;
		}




		/// <summary> In ASCII mode, allows to address one of 247 remote devices on the bus </summary>
		public byte DeviceAddress {
			get { return this.deviceAddress; }
			set { this.deviceAddress = value; }
		}




		/// <summary> Packages yModbusReqBuf into an ASCII modbus message. Note that neither LRC nor device address are provided in the input buffer, and they are added in this function. </summary>
		private byte[] FmtIntoAscii(byte[] yModbusReqBuf) {
			byte[] yAscii = null;

			try {
				// ASCII has a device address in the front that's not provided in the input buffer.
				byte[] yAsciiReqBufTmp = new byte[yModbusReqBuf.Length + 1];
				// The address byte must come first, before the LRC is computed, because the LRC
				// covers it.
				yAsciiReqBufTmp[0] = this.deviceAddress;
				System.Buffer.BlockCopy(yModbusReqBuf, 0, yAsciiReqBufTmp, 1, yModbusReqBuf.Length);

				// ASCII has a LRC in the end that's not provided in the input buffer.
				byte[] yAsciiReqBuf = CalcAndAppendLRC(yAsciiReqBufTmp);

				// Now the buffer is formatted correctly, but we have to convert from binary to ASCII. Binary implementation would end up here.
				yAscii = new byte[yAsciiReqBuf.Length * 2 + 3];
				// idx starts at 0 and is pre-incremented, so hex characters begin at index 1 and
				// index 0 stays free for ':'.
				int idx = 0;
				foreach(byte b in yAsciiReqBuf) {
					byte[] yDouble = Helper.ByteToAsciiHex(b);
					yAscii[++idx] = yDouble[0];
					yAscii[++idx] = yDouble[1];
				}

				// ASCII frames have a start-of-frame delimiter and an EOF delimiter that are not provided in the input buffer.
				yAscii[0] = (byte)':';
				yAscii[++idx] = 0x0d;
				yAscii[++idx] = 0x0a;
			}
			catch {
				// Any failure gives null, and callers then pass null to WriteToPort.
				yAscii = null;
			}

			return yAscii;
		}




		/// <summary> Takes responses from a MODBUS ASCII device and converts it into binary bytes. </summary>
		private byte[] ConvertFromAscii(byte[] ModbusRespBuf) {
			byte[] yBin = null;

			// An empty response throws an IndexOutOfRangeException here, not a FormatException.
			if(ModbusRespBuf[0] != ':') {
				throw new FormatException("ModBus ASCII frame must start with a ':' character");
			}

			// First strip off the ':' and the footer.
			byte[] yAsciiInputInnards = new byte[ModbusRespBuf.Length - 3];
			System.Buffer.BlockCopy(ModbusRespBuf, 1, yAsciiInputInnards, 0, yAsciiInputInnards.Length);

			// Now convert the byte array into an array of bytes by taking pairs of characters in the ASCII array as ASCII encoded integers.
			byte[] yAsciiBytes = new byte[yAsciiInputInnards.Length / 2];
			int idx = -1;
			// An odd number of inner characters throws an IndexOutOfRangeException on n+1.
			for(int n=0; n<yAsciiInputInnards.Length; n+=2) {
				System.Text.StringBuilder sbAsciiHexByte = new System.Text.StringBuilder();
				sbAsciiHexByte.Append((char)yAsciiInputInnards[n]);
				sbAsciiHexByte.Append((char)yAsciiInputInnards[n+1]);
				yAsciiBytes[++idx] = Helper.AsciiHexToByte(sbAsciiHexByte.ToString());
			}

			// This packet is now a binary packet. Verify the LRC.
			if(Helper.CalcLRC(yAsciiBytes) != 0) {
				throw new FormatException("ModBus ASCII LRC failure");
			}

			// Strip off the device address and LRC.
			yBin = new byte[yAsciiBytes.Length - 2];
			System.Buffer.BlockCopy(yAsciiBytes, 1, yBin, 0, yBin.Length);

			return yBin;
		}




		/// <summary> Takes a binary byte array and returns a new array with its LRC appended onto yBufIn. </summary>
		private static byte[] CalcAndAppendLRC(byte[] yBufIn) {
			byte[] yBufOut = new byte[yBufIn.Length+1];
			System.Buffer.BlockCopy(yBufIn, 0, yBufOut, 0, yBufIn.Length);
			yBufOut[yBufIn.Length] = Helper.CalcLRC(yBufIn);

			return yBufOut;
		}




		/// <summary> A pseudo-struct with two fields to track a modbus poll of addresses starting at Address and going sequentially for the given size. </summary>
		public class ModBusPoll {
			public int Address;
			public int Size;

			public ModBusPoll(int addr, int size) {
				this.Address = addr;
				this.Size = size;
			}
		}


		/// <summary> A modbus poll that additionally carries the values to write, starting at Address and going sequentially for the given size. </summary>
		public class ModBusWritePoll : ModBusPoll {
			public ushort[] Values;

			public ModBusWritePoll(int addr, int size, ushort[] vals) : base(addr, size) {
				this.Values = vals;
			}
		}




		/// <summary> Figures out how many polls to do keeping in mind the given pollSize. </summary>
		private List<ModBusPoll> BuildReadPollList(List<int> addrs, int pollSize) {
			
			// Sorts the caller's list in place.
			List<ModBusPoll> polls = new List<ModBusPoll>();
			addrs.Sort();
			for(int i = 0; i < addrs.Count; ) {
				int curAddr = addrs[i];
				int span = 0;
				// A poll covers addresses within pollSize of its first one, so gaps are read and
				// discarded later. With pollSize 20, addresses 40001, 40005 and 40030 give polls
				// (40001, 5) and (40030, 1).
				for(; i < addrs.Count && addrs[i] - curAddr < pollSize; i++) {
					span = addrs[i] - curAddr + 1;
				}
				polls.Add(new ModBusPoll(curAddr, span));
			}
			
			return polls;
		}




		/// <summary> Figures out how many polls to do keeping in mind the given pollSize. </summary>
		private List<ModBusWritePoll> BuildWritePollList(Dictionary<int, ushort> writes, int pollSize) {
			
			List<ModBusWritePoll> polls = new List<ModBusWritePoll>();

			// Coalesce addresses that are next to one another. Go as far as possible up to pollSize.
			List<int> addrs = new List<int>(writes.Keys);
			addrs.Sort();
			for(int i = 0; i < addrs.Count; ) {
				int curAddr = addrs[i++];

				int j;
				// j counts the run length and stops at pollSize or at the first gap. With pollSize
				// 18, addresses 40001-40003 and 40007 give (40001, 3) and (40007, 1).
				for(j = 1;
				        i < addrs.Count
				        && j < pollSize
				        && addrs[i-1] + 1 == addrs[i];
				    j++, i++) {
					// Purposely left blank.
				}
				ushort[] vals = new ushort[j];
				for(int k = 0; k < j; k++)  {
					// curAddr+k is in the dictionary because the run had no gaps.
					vals[k] = writes[curAddr+k];
				}
				polls.Add(new ModBusWritePoll(curAddr, j, vals));
			}
			
			return polls;
		}




		/// <summary> Given an instance of ModBusPoll, yields pairs that map addresses to result values. </summary>
		private IEnumerable<KeyValuePair<int, ushort>> TryReadPoll(ModBusPoll poll) {
			ushort[] response = null;
			int attempts = 3;
			bool success = false;
			Exception lastException = null;

			// Up to 3 tries with 250 ms between them. A sleep also follows the last failure.
			while(attempts-- > 0 && !success) {
				try {
					// One poll never mixes kinds, so checking the first address picks the function
					// for the whole poll.
					if(IsRegAddr(poll.Address)) {
						response = this.ReadRegisters(poll.Address, poll.Size);
					}
					else {
						response = this.ReadCoils(poll.Address, poll.Size);
					}
					success = true;
				}
				catch(Exception ex) {
					lastException = ex;

					// Wait a small amount of time and try again.
					Thread.Sleep(250 /*ms*/);
				}
			}

			if(!success) {
				throw lastException;
			}

			for(int k=0; k<response.Length; k++) {
				yield return new KeyValuePair<int, ushort>(poll.Address + k, response[k]);
			}
		}




		/// <summary> Returns whether the given address is a valid coil address. </summary>
		private bool IsCoilAddr(int addr) {
			return MinCoil <= addr && addr <= MaxCoil;
		}




		/// <summary> Returns whether the given address is a valid register address. </summary>
		private bool IsRegAddr(int addr) {
			return MinReg <= addr && addr <= MaxReg;
		}




		/// <summary> Divides addresses into coils and registers. </summary>
		private void PartitionMBAddrs(List<int> addrs, out List<int> regs, out List<int> coils) {

			regs = new List<int>();
			coils = new List<int>();

			foreach(int i in addrs) {
				if(this.IsCoilAddr(i)) {
					coils.Add(i);
				}
				else if(this.IsRegAddr(i)) {
					regs.Add(i);
				}
				else {
					throw new ArgumentException("Must provide a valid register or coil addresses", "addrs");
				}
			}
		}




		/// <summary> Given a list of desired modbus addresses to read at once, yields pairs from address to value read. </summary>
		public IEnumerable<KeyValuePair<int, ushort>> PollReadAny(List<int> addrs) {

			// Addresses inside a poll span that were not requested are filtered out below.
			// Duplicates in the request collapse here.
			Dictionary<int, bool> addrLookup = new Dictionary<int, bool>();
			foreach(int i in addrs) {
				addrLookup[i] = true;
			}

			List<int> regs, coils;
			PartitionMBAddrs(addrs, out regs, out coils);

			// Registers are read 20 at a time and coils 16 at a time. Registers are polled before
			// coils.
			List<ModBusPoll> polls = this.BuildReadPollList(regs, 20);
			polls.AddRange(this.BuildReadPollList(coils, 16));

			foreach(ModBusPoll poll in polls) {
				foreach(KeyValuePair<int, ushort> result in this.TryReadPoll(poll)) {
					if(addrLookup.ContainsKey(result.Key)) {
						yield return result;
					}
				}
			}
		}




		/// <summary> Simple convenience method to call PollReadAny with a single address. </summary>
		public ushort PollReadSingle(int addr) {
			// Returns the first match. Throws KeyNotFoundException if the device returned nothing
			// for addr.
			foreach(KeyValuePair<int, ushort> item in PollReadAny(new List<int>{addr})) {
				if(item.Key == addr) {
					return item.Value;
				}
			}
			throw new KeyNotFoundException();
		}




		/// <summary> Given a modbus write poll to perform, sends it to the device. </summary>
		public void TryWritePoll(ModBusWritePoll poll) {

			// The same retry policy as TryReadPoll. A write may reach the device more than once.
			bool success = false;
			Exception lastException = null;

			int attempts = 3;
			while(attempts-- > 0 && !success) {
				try {
					if(IsRegAddr(poll.Address)) {
						this.SetRegisters(poll.Address, poll.Values);
					}
					else {
						this.SetCoils(poll.Address, poll.Values);
					}
					success = true;
				}
				catch(Exception ex) {
					lastException = ex;

					// Wait a small amount of time and try again.
					Thread.Sleep(250 /*ms*/);
				}
			}

			if(!success) {
				throw lastException;
			}
		}




		/// <summary> Given a dictionary from address to value, generate ModBusWritePoll objects for setting up those variables. </summary>
		public List<ModBusWritePoll> PollsForAny(Dictionary<int, ushort> writes) {

			Dictionary<int, ushort> regs  = new Dictionary<int, ushort>();
			Dictionary<int, ushort> coils = new Dictionary<int, ushort>();
			List<int> rAdds, cAdds;
			PartitionMBAddrs(new List<int>(writes.Keys), out rAdds, out cAdds);
			foreach(int i in rAdds) {
				regs[i] = writes[i];
			}
			foreach(int i in cAdds) {
				coils[i] = writes[i];
			}

			// Writes take up to 18 registers or 120 coils per poll.
			List<ModBusWritePoll> polls = this.BuildWritePollList(regs, 18);
			polls.AddRange(this.BuildWritePollList(coils, 120));

			return polls;
		}




		/// <summary> Given a dictionary from address to value, set all the variables accordingly. </summary>
		public void PollWriteAny(Dictionary<int, ushort> writes) {

			List<ModBusWritePoll> polls = PollsForAny(writes);

			// Polls run in order. A failure stops the loop and leaves earlier polls already
			// written.
			foreach(ModBusWritePoll poll in polls) {
				this.TryWritePoll(poll);
			}
		}




		/// <summary> Simple convenience method to call PollWriteAny with a single address. </summary>
		public void PollWriteSingle(int addr, ushort val) {
			Dictionary<int, ushort> d = new Dictionary<int, ushort>();
			d[addr] = val;
			this.PollWriteAny(d);
		}




		/// <summary> Queries the device and attempts to read the coil status at the given address. Only reads one coil. Throws a ModBusException if the read fails. </summary>
		public ushort ReadCoil(int nCoilAdd) {
			return this.ReadCoils(nCoilAdd, 1)[0];
		}




		/// <summary> Queries the device and attempts to read the coil status starting at the given address. </summary>
		public ushort[] ReadCoils(int addr, int count) {

			// Local vars
			byte[] yModbusReqBuf  = new byte[0];
			byte[] yAscii = null;
			byte[] yModbusRespBuf = null;
			byte[] yModbusRespBufTmp  = new byte[0];

			// Adjust address
			addr += _nCoilAddAdj;

			// Check inputs
			if(count <= 0) {
				throw new ArgumentOutOfRangeException("count", "Count must be a positive integer");
			}
			if(addr < _nMinAdd || addr > _nMaxAdd) {
				throw new ArgumentOutOfRangeException("addr", "Address must be a within the legal range for ModBus addresses");
			}

			// Format binary buffers
			List<byte> lModbusReqBuf = new List<byte>();
			lModbusReqBuf.Add(_FuncReadCoils);
			lModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2((ushort)addr));
			lModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2((ushort)count));
			yModbusReqBuf = lModbusReqBuf.ToArray();

			// Convert binary buffers into ASCII
			yAscii = this.FmtIntoAscii(yModbusReqBuf);

			// Send data to port
			this.SerialConnection.WriteToPort(yAscii);

			// Receive data from port
			byte[] yAsciiRespBuf = this.SerialConnection.ReadFromPort();

			// Convert the response from Ascii to binary
			yModbusRespBuf = this.ConvertFromAscii(yAsciiRespBuf);

			// Check response code
			if(yModbusRespBuf[0] > 0x80) {
				throw new ModBusException(yModbusRespBuf[1]);
			}

			// Discard function code and byte count
			yModbusRespBufTmp = new byte[yModbusRespBuf.Length - 2];
			Array.ConstrainedCopy(yModbusRespBuf, 2, yModbusRespBufTmp, 0, yModbusRespBufTmp.Length);

			return Helper.ConvertCoils(yModbusRespBufTmp, count);
		}




		/// <summary> Queries the device and attempts to set the coil status at the given address. Throws a ModBusException if the set fails. </summary>
		public int SetCoil(int addr, bool coil) {

			// Local vars
			byte[] yModbusReqBuf  = new byte[0];
			byte[] yAscii = null;
			byte[] yModbusRespBuf = null;

			// Adjust address.
			addr += _nCoilAddAdj;

			// Check inputs
			if(addr < _nMinAdd || addr > _nMaxAdd) {
				throw new ArgumentOutOfRangeException("addr", "Address must be a within the legal range for ModBus addresses");
			}

			// Format binary buffers
			List<byte> lModbusReqBuf = new List<byte>();
			// The single-coil write sends ON as FF 00 and OFF as 00 00.
			lModbusReqBuf.Add(_FuncWriteCoil);
			lModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2((ushort)addr));
			if(coil) {
				lModbusReqBuf.AddRange(new byte[]{ 0xff, 0x00 });
			}
			else {
				lModbusReqBuf.AddRange(new byte[2]);
			}
			yModbusReqBuf = lModbusReqBuf.ToArray();

			// Convert binary buffers into ASCII
			yAscii = this.FmtIntoAscii(yModbusReqBuf);

			// Send data to port
			this.SerialConnection.WriteToPort(yAscii);

			// Receive data from port
			byte[] yAsciiRespBuf = this.SerialConnection.ReadFromPort();

			// Convert the response from Ascii to binary
			yModbusRespBuf = this.ConvertFromAscii(yAsciiRespBuf);

			// Check response code
			if(yModbusRespBuf[0] > 0x80) {
				throw new ModBusException(yModbusRespBuf[1]);
			}

			// There's no other data to verify, if the function code is right than it succeeded.

			return 1;
		}




		/// <summary> Queries the device and attempts to write the coils status starting at the given address. Returns the number of coils set. Throws an IOException if the device set a different number. </summary>
		public int SetCoils(int addr, ushort[] coils) {

			// Local vars
			int count = coils.Length;
			byte[] yModbusReqBuf  = new byte[0];
			byte[] yAscii = null;
			byte[] yModbusRespBuf = null;
			// Coils are packed before count is checked, so an empty array reaches ConvertToCoils
			// first.
			byte[] yCoilBuf = Helper.ConvertToCoils(coils);

			// Adjust address
			addr += _nCoilAddAdj;

			// Check inputs
			if(count <= 0) {
				throw new ArgumentOutOfRangeException("count", "Count must be a positive integer");
			}
			if(addr < _nMinAdd || addr > _nMaxAdd) {
				throw new ArgumentOutOfRangeException("addr", "Address must be a within the legal range for ModBus addresses");
			}

			// Format binary buffers
			List<byte> lModbusReqBuf = new List<byte>();
			lModbusReqBuf.Add(_FuncWriteCoils);
			lModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2((ushort)addr));
			lModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2((ushort)count));
			// The byte count is the number of packed coil bytes, for example 10 coils give 2
			// bytes.
			lModbusReqBuf.Add((byte)yCoilBuf.Length);
			lModbusReqBuf.AddRange(yCoilBuf);
			yModbusReqBuf = lModbusReqBuf.ToArray();

			// Convert binary buffers into ASCII
			yAscii = this.FmtIntoAscii(yModbusReqBuf);

			// Send data to port
			this.SerialConnection.WriteToPort(yAscii);

			// Receive data from port
			byte[] yAsciiRespBuf = this.SerialConnection.ReadFromPort();

			// Convert the response from Ascii to binary
			yModbusRespBuf = this.ConvertFromAscii(yAsciiRespBuf);

			// Check response code
			if(yModbusRespBuf[0] > 0x80) {
				throw new ModBusException(yModbusRespBuf[1]);
			}
			// In the echo, bytes 3-4 hold the quantity, high byte first.
			int countFromDev = (yModbusRespBuf[3] << 8) | yModbusRespBuf[4];
			if(countFromDev != count) {
				throw new System.IO.IOException("Server set fewer than the requested number of coils");
			}

			return countFromDev;
		}




		/// <summary> Queries the device and attempts to read the register status at the given address. Only reads one register. Throws a ModBusException if the read fails. </summary>
		public ushort ReadRegister(int addr) {
			return this.ReadRegisters(addr, 1)[0];
		}




		/// <summary> Queries the device and attempts to read the register status starting at the given address. </summary>
		public ushort[] ReadRegisters(int addr, int count) {

			// Local vars
			ushort[] regVals = new ushort[count];
			byte[] yModbusReqBuf  = new byte[0];
			byte[] yAscii = null;
			byte[] yModbusRespBuf = null;

			// Adjust address.
			addr += _nRegAddAdj;

			// Check inputs
			if(count <= 0) {
				throw new ArgumentOutOfRangeException("count", "Count must be a positive integer");
			}
			if(addr < _nMinAdd || addr > _nMaxAdd) {
				throw new ArgumentOutOfRangeException("addr", "Address must be a within the legal range for ModBus addresses");
			}

			// Format binary buffers
			List<byte> lModbusReqBuf = new List<byte>();
			lModbusReqBuf.Add(_FuncReadRegs);
			lModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2((ushort)addr));
			lModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2((ushort)count));
			yModbusReqBuf = lModbusReqBuf.ToArray();

			// Convert binary buffers into ASCII
			yAscii = this.FmtIntoAscii(yModbusReqBuf);

			// Send data to port
			this.SerialConnection.WriteToPort(yAscii);

			// Receive data from port
			byte[] yAsciiRespBuf = this.SerialConnection.ReadFromPort();

			// Convert the response from Ascii to binary
			yModbusRespBuf = this.ConvertFromAscii(yAsciiRespBuf);

			// Check response code
			if(yModbusRespBuf[0] > 0x80) {
				throw new ModBusException(yModbusRespBuf[1]);
			}
			// Only a minimal length is checked. A response shorter than 2+2*count throws
			// IndexOutOfRangeException in the loop.
			if(yModbusRespBuf.Length < 4) {
				throw new System.IO.IOException("Server responded with a truncated message");
			}

			byte[] buf = new byte[2];
			for (int i = 0; i < count; i++) {
				// Register data starts at index 2, after the function code and byte count. Each
				// register is two bytes.
				buf[0] = yModbusRespBuf[2 + i * 2 + 0];
				buf[1] = yModbusRespBuf[2 + i * 2 + 1];
				regVals[i] = Helper.CvtByte2ToUInt16(buf);
			}

			return regVals;
		}




		/// <summary> Queries the device and attempts to set the register status at the given address. Throws a ModBusException if the set fails. </summary>
		public int SetRegister(int addr, ushort reg) {

			// Local vars
			int nRetVal = 0;
			byte[] yModbusReqBuf  = new byte[0];
			byte[] yAscii = null;
			byte[] yModbusRespBuf = null;

			// Adjust address.
			addr += _nRegAddAdj;

			// Check inputs
			if(addr < _nMinAdd || addr > _nMaxAdd) {
				throw new ArgumentOutOfRangeException("addr", "Address must be a within the legal range for ModBus addresses");
			}

			// Format binary buffers
			List<byte> lModbusReqBuf = new List<byte>();
			lModbusReqBuf.Add(_FuncWriteReg);
			lModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2((ushort)addr));
			lModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2(reg));
			yModbusReqBuf = lModbusReqBuf.ToArray();

			// Convert binary buffers into ASCII
			yAscii = this.FmtIntoAscii(yModbusReqBuf);

			// Send data to port
			this.SerialConnection.WriteToPort(yAscii);

			// Receive data from port
			byte[] yAsciiRespBuf = this.SerialConnection.ReadFromPort();

			// Convert the response from Ascii to binary
			yModbusRespBuf = this.ConvertFromAscii(yAsciiRespBuf);

			// Check response code
			if(yModbusRespBuf[0] > 0x80) {
				throw new ModBusException(yModbusRespBuf[1]);
			}
			// Indexes 3-4 of the response and the request are the value bytes, so 1 is returned
			// only if the value echo matches.
			if(yModbusRespBuf[3] == lModbusReqBuf[3] && yModbusRespBuf[4] == lModbusReqBuf[4]) {
				nRetVal++;	// Do not increment the happiness counter unless the echo is correct.
			}

			return nRetVal;
		}




		/// <summary> Queries the device and attempts to write the registers status starting at the given address. Throws an IOException if the device's echo does not match the request. </summary>
		public void SetRegisters(int addr, ushort[] regs) {

			// Local vars
			int count = regs.Length;
			byte[] yModbusReqBuf  = new byte[0];
			byte[] yAscii = null;
			byte[] yModbusRespBuf = null;

			// Adjust address.
			addr += _nRegAddAdj;

			// Check inputs
			if(addr < _nMinAdd || addr > _nMaxAdd) {
				throw new ArgumentOutOfRangeException("addr", "Address must be a within the legal range for ModBus addresses");
			}

			// Format binary buffers
			List<byte> lModbusReqBuf = new List<byte>();
			lModbusReqBuf.Add(_FuncWriteRegs);
			lModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2((ushort)addr));
			lModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2((ushort)count));
			// The byte count is a single byte, so count must stay at or below 127. PollsForAny
			// keeps it at 18.
			lModbusReqBuf.Add((byte)(count * 2));
			foreach(ushort reg in regs) {
				lModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2(reg));
			}
			yModbusReqBuf = lModbusReqBuf.ToArray();

			// Convert binary buffers into ASCII
			yAscii = this.FmtIntoAscii(yModbusReqBuf);

			// Send data to port
			this.SerialConnection.WriteToPort(yAscii);

			// Receive data from port
			byte[] yAsciiRespBuf = this.SerialConnection.ReadFromPort();

			// Convert the response from Ascii to binary
			yModbusRespBuf = this.ConvertFromAscii(yAsciiRespBuf);

			// Check response code
			if(yModbusRespBuf[0] > 0x80) {
				throw new ModBusException(yModbusRespBuf[1]);
			}
			// The echo must repeat the function code, start address and quantity, which are the
			// first 5 bytes.
			for(int i=0; i<5; i++) {
				if(yModbusRespBuf[i] != lModbusReqBuf[i]) {
					throw new System.IO.IOException("Server returned unexpected response");
				}
			}
		}




		/// <summary> Queries through a read request for a general reference. </summary>
		public ushort[] ReadGeneralReference(int referenceType, int fileNumber, int addr, int count) {

			// Local vars
			ushort[] regVals = new ushort[count];
			byte[] yModbusReqBuf = new byte[0];

			// Check inputs
			if(count <= 0) {
				throw new ArgumentOutOfRangeException("count", "Count must be a positive integer");
			}
			if(addr < _nMinAdd || addr > _nMaxAdd) {
				throw new ArgumentOutOfRangeException("addr", "Address must be a within the legal range for ModBus addresses");
			}
			if(referenceType < byte.MinValue || referenceType > byte.MaxValue) {
				throw new ArgumentOutOfRangeException("referenceType", "Reference type must be a within the legal range");
			}
			if(fileNumber < _nMinAdd || fileNumber > _nMaxAdd) {
				throw new ArgumentOutOfRangeException("fileNumber", "File number must be a within the legal range");
			}

			// Format buffer with reference type, file number, address
			List<byte> lModbusReqBuf = new List<byte>();
			lModbusReqBuf.Add(_FuncReadGenRef);
			// 7 is the sub-request length: reference type (1), file (2), address (2) and count
			// (2).
			lModbusReqBuf.Add(7);
			lModbusReqBuf.Add((byte)referenceType);
			lModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2((ushort)fileNumber));
			lModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2((ushort)addr));
			lModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2((ushort)count));
			yModbusReqBuf = lModbusReqBuf.ToArray();

			// Convert binary buffers into ASCII
			byte[] yAscii = this.FmtIntoAscii(yModbusReqBuf);

			// Send data to port
			this.SerialConnection.WriteToPort(yAscii);

			// Receive data from port
			byte[] yAsciiRespBuf = this.SerialConnection.ReadFromPort();

			// Convert the response from Ascii to binary
			byte[] yModbusRespBuf = this.ConvertFromAscii(yAsciiRespBuf);

			// Check response code
			if(yModbusRespBuf[0] > 0x80) {
				throw new ModBusException(yModbusRespBuf[1]);
			}
			if(yModbusRespBuf.Length < 4) {
				throw new System.IO.IOException("Server responded with a truncated message");
			}

			byte[] buf = new byte[2];
			for (int i = 0; i < count; i++) {
				// Data starts at 4, after the function code, response length, sub-response length
				// and reference type.
				buf[0] = yModbusRespBuf[4 + i * 2 + 0];
				buf[1] = yModbusRespBuf[4 + i * 2 + 1];
				regVals[i] = Helper.CvtByte2ToUInt16(buf);
			}

			return regVals;
		}




		/// <summary> Repeatedly queries through a read request for a general reference. </summary>
		public ushort[] TryReadGeneralReference(int referenceType, int fileNumber, int addr, int count) {
			int attempts = 3;
			Exception lastException = null;

			// Returns on the first success. Otherwise, after 3 failures, rethrows the last error.
			while(attempts-- > 0) {
				try {
					return this.ReadGeneralReference(referenceType, fileNumber, addr, count);
				}
				catch(Exception ex) {
					lastException = ex;

					// Wait a small amount of time and try again.
					Thread.Sleep(250 /*ms*/);
				}
			}

			throw lastException;
		}




		/// <summary> Queries through a write request for a general reference. </summary>
		public void WriteGeneralReference(int referenceType, int fileNumber, int addr, ushort[] regs) {

			// Local vars
			int count = regs.Length;
			byte[] yModbusReqBuf = new byte[0];

			// Check inputs
			if(addr < _nMinAdd || addr > _nMaxAdd) {
				throw new ArgumentOutOfRangeException("addr", "Address must be a within the legal range for ModBus addresses");
			}
			if(referenceType < byte.MinValue || referenceType > byte.MaxValue) {
				throw new ArgumentOutOfRangeException("referenceType", "Reference type must be a within the legal range");
			}
			if(fileNumber < _nMinAdd || fileNumber > _nMaxAdd) {
				throw new ArgumentOutOfRangeException("fileNumber", "File number must be a within the legal range");
			}

			// Format buffer with reference type, file number, address
			List<byte> lModbusReqBuf = new List<byte>();
			lModbusReqBuf.Add(_FuncWriteGenRef);
			// The byte field holds 7 header bytes plus 2 per value, so more than 124 values wraps.
			lModbusReqBuf.Add((byte)(7 + 2 * count));	// Reference type, file number, address, count, and the values
			lModbusReqBuf.Add((byte)referenceType);
			lModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2((ushort)fileNumber));
			lModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2((ushort)addr));
			lModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2((ushort)count));
			foreach(ushort reg in regs) {
				lModbusReqBuf.AddRange(Helper.CvtUInt16ToByte2(reg));
			}
			yModbusReqBuf = lModbusReqBuf.ToArray();

			// Convert binary buffers into ASCII
			byte[] yAscii = this.FmtIntoAscii(yModbusReqBuf);

			// Send data to port
			this.SerialConnection.WriteToPort(yAscii);

			// Receive data from port
			byte[] yAsciiRespBuf = this.SerialConnection.ReadFromPort();

			// Convert the response from Ascii to binary
			byte[] yModbusRespBuf = this.ConvertFromAscii(yAsciiRespBuf);

			// Check response code
			if(yModbusRespBuf[0] > 0x80) {
				throw new ModBusException(yModbusRespBuf[1]);
			}
			// Compares the function code, the request length, the reference type and the file
			// number against the echo.
			for(int i=0; i<5; i++) {
				if(yModbusRespBuf[i] != yModbusReqBuf[i]) {
					throw new System.IO.IOException("Server returned unexpected response");
				}
			}
		}




		/// <summary> Repeatedly queries a write request for a general reference until it works. </summary>
		public void TryWriteGeneralReference(int referenceType, int fileNumber, int addr, ushort[] regs) {
			int attempts = 3;
			Exception lastException = null;

			while(attempts-- > 0) {
				try {
					this.WriteGeneralReference(referenceType, fileNumber, addr, regs);
					return;
				}
				catch(Exception ex) {
					lastException = ex;

					// Wait a small amount of time and try again.
					Thread.Sleep(250 /*ms*/);
				}
			}

			throw lastException;
		}
	}
}
