# One folder, out/, holds the add-in, the service stand-in, the native stand-ins and the host.
OUT := $(CURDIR)/out
MONO_ENV := MONO_IOMAP=all

.PHONY: all build native addin host test run clean

all: build

build: native addin host

native:
	mkdir -p $(OUT)
	gcc -shared -fPIC -O2 -o $(OUT)/libkernel32.so stubs/native/kernel32.c -lpthread
	gcc -shared -fPIC -O2 -o $(OUT)/libuser32.so stubs/native/user32.c
	cp stubs/native/QuataVik.dll.config $(OUT)/

addin:
	dotnet build -nologo -v q stubs/SDKServer/MinonoSDKServer.csproj -o $(OUT)

host: addin
	mcs -nologo -debug -target:winexe -out:$(OUT)/OutlookHost.exe \
	    -r:$(OUT)/QuataVik.dll -r:$(OUT)/Microsoft.Office.Tools.Stub.dll \
	    -r:System.Windows.Forms.dll -r:System.Drawing.dll -r:Microsoft.CSharp.dll \
	    -recurse:'stubs/OutlookHost/*.cs'

test: build
	$(MONO_ENV) dotnet test -nologo tests/QuataVik.Tests/QuataVik.Tests.csproj

run: build
	cd $(OUT) && $(MONO_ENV) mono OutlookHost.exe $(ARGS)

clean:
	rm -rf $(OUT) src/bin src/obj stubs/*/bin stubs/*/obj tests/*/bin tests/*/obj
