// Stand-in for the update server that can't be had here: the keys of the update information.
// The project made these two 2048-bit pairs for the update format (a file format's keys, not a licence):
//  - InfoCryptKeyXml: the public half of the pair whose private half PrivoRix.cs holds (privKeyXml) to decrypt the information.
//  - InfoSignKeyXml: the private half of the pair whose public half PrivoRix.cs holds (pubKeyXml) to verify its signature.
namespace StandInServers
{
	public static class UpdateKeys
	{
		public const string InfoCryptKeyXml =
			"<RSAKeyValue><Modulus>pvFr6uPjC++Kfx75rC0LrShexsbh3LSBk39KA0QNz29/afaPnBh/DKs/MHjZYcU978S21/t22kCvctSbUnDfzaLvwNxGqZhZDKNBxIbTQqmy+F1PgMH8QFFKttm/BG/FBKEK+gYP6wK8r/hozxDAOnhJGn7oaiplg+3Our6D7PJukVC3X3ujPZtPvZLT4O0ePRdyYSXXeS1FMx4P+BnKP39Ysog09TZv/UXhcvKZD3AGTMrlbu7KlGhge2ynIqSkHzTDWjtwChoYyT+87ucJVkD+e8HEzefJScbccLhzFh30SlgF1VHTdv/vm2lqqCq0WF81E1yKShDW3InXl9+r/Q==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

		public const string InfoSignKeyXml =
			"<RSAKeyValue><Modulus>gVeUZke/U9x1aMjJndt3Co3e307815os6zQf+j3vt6Obg5J6/JhnStFKDXbfq+b9KPgrbAUv9afomW/RsoXhoi9nKFb8rySVLscHZ2Pi2Aa8yoaXJLuwhmiH/4qvfYD/003ZorMPPEuLQ4psXMkgDKtr960bXNGC+LbRmLcXxVVYujptkvPU3Ae+XjKuw9H7ZYe4vt5qPxLcmy691lUIzPW5/SdauACsO64F0U/lhlGdhcGzeq1ZIrS1kxEtiSXdqpPsTCBQuMwWfWgYO+sNi+ccseIcWtmgBEC52dNloCHQ0A1NN32mBZzHYOe5QfIEj+KRv2y2O9k6x0hG7dZSBw==</Modulus><Exponent>AQAB</Exponent><P>vSSTbCgOMoVBxZp9QMGj6HpXWEDDprt0heGXiE3ynAaDOMfK62dyJg1zsCD3XFgp5Q4TETFmNVVzfaVv8PcCJHCuoa7fF+oCiP9PIUmaWTyw35vjxPiP3Ff9dS2JkmGFNSDX+A6ZXCyaRJMsaEONIVHoScF+vYaN1BtnPpJbbcs=</P><Q>rw+rL76fdsQU4XGhW7v69Wjsyou37znL/Quoyg0i/jH+WUzh79Ye+Ne45r7tW/GGdjhzw9sdFarfkroR4oSKsvz8OVq5ifv0wpXD9KYkIGnQQg7uFueaHo0jA1ooWlDYEosvx17dz/0PRfVt2cJsTxScmkIza7xCQx36yTDW5TU=</Q><DP>IO1KIM0EU7UxEwZnAav0LdeGdx2nMdJ2YYw5RghT0OetVmgpojt6+rbiyemjRlcuy+pcVWTlJym+FkSDrU5C+DcJn6oCunYJhPH1Q5U9ooVXQUYxK6wd1z0WKZ0I0wvZFbum/U8FUa+OF5wLYgdIfWF178kYmEPhUuiGW7U852s=</DP><DQ>jSaLFsISfYZ4d5ZRTk/xd3KUinPBaOgnK+78t32EG4Vf2cz9143EB0yYz6ReaeYCTswRu3euqcvO3NWemg/YbZ1CGVSniTRYE5UCHP7g3imzO7AiFOHFCKEv/AHzy26n6bvEWHKLUqpuaDAN1KjI/7JU2qRKJbHzk35WuWXhv4k=</DQ><InverseQ>MCgeq698C6ZNXiL3+oiU1nhJ+dxM6mI+zVjyB1/jyqSPm4pFWo7ARGTnEDNo8JOx/hv1+9Tm/MfOYKqTsvEq6Nmz2J15JgpNyfmlssd8Y9lvFxslGH30w/9T60920AGsx/recyNAMtLUYW3gsTmuQOIvHhzZtx1H7LatMMeUG0Y=</InverseQ><D>APUJ9xvO0asO/2CFBXMLVXupS5PFET9l17PCDNMKhBxk2TtrR5VFJmuYFbNsglQqSXRUte7v5OyCLyiBr8WH3vBk3gqOwikOJZN5fY1ir2CVYxZN5gqxir0ZTI3VMKOUwRaRZr/WfAa/GBfdJ26hmxZlrSaNzkkKpBaORIgOV/qABJnRemnmhqZi2sulOvnD3SPs5ydOFOHGoh/ikb3tbpHRfcnySZCrxhkdHhJB+nHjEJ656KzM//ojA9eqvfEE98xtwUVJyOukOMXwR2oJCiiQDARVxdKo8SsG8LmosHHE5gxYeUdE/Zi2OY+RM1NqnUfBMmN2CZ3EspcinokqKQ==</D></RSAKeyValue>";
	}
}
