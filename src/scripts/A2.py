# Device script of the A2 temperature and humidity device, run by ucCommView1 with "host"
# (DevDataHost): once when the view opens, then again on every complete packet.
#
# Read command:  A2 03 00 00 00 02 0D 0A
# Reply packet:  A2 03 04 TH TL HH HL 0D 0A
#   TH TL  temperature, signed 16-bit big-endian, in 0.1 C
#   HH HL  relative humidity, unsigned 16-bit big-endian, in 0.1 %RH

# Item names are the sensor Names of config/A2.ini.
host.DevItemAdd("Temperature", "Temperature(C)", "255,0,0")
host.DevItemAdd("Humidity", "Humidity(%RH)", "0,0,255")
host.SetReadCmd("A2 03 00 00 00 02 0D 0A")
host.SetTimer(500)
host.DevItemInitEnd()

packet = [int(b, 16) for b in host.GetCurComStr().split()]
if len(packet) >= 9 and packet[0] == 0xA2 and packet[1] == 0x03 and packet[2] == 4:
    temperature = (packet[3] << 8) | packet[4]
    if temperature >= 0x8000:
        temperature -= 0x10000
    host.AddItemValue("Temperature", temperature / 10.0)
    host.AddItemValue("Humidity", ((packet[5] << 8) | packet[6]) / 10.0)
